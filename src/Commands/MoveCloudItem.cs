using System.Management.Automation;

using TorbeRo.Client.Command;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
/// <summary>
    /// Move cloud item cmdlet.
    /// </summary>
    [Cmdlet(VerbsCommon.Move, "CloudItem")]
    public class MoveCloudItem : CopyCloudItem
    {
        /// <summary>
        /// Gets the progress message.
        /// </summary>
        /// <returns></returns>
        protected override string GetProgressMessage()
        {
            return Properties.Resources.OperationMoveInProgress;
        }

        /// <summary>
        /// Gets the comand type.
        /// </summary>
        /// <returns></returns>
        protected override CommandType GetComandType()
        {
            // Selects a move rather than the inherited copy; the progress message above is changed
            // to match.
            return CommandType.Move;
        }

        /// <summary>
        /// Gathers headers and specific parameters through the same base helpers as a copy, but
        /// packs them into MoveOptions.
        /// </summary>
        protected override object GetParameters()
        {
            var parameters = new MoveOptions();
            parameters.SetHeaders(GetHeaders());
            parameters.SetSpecificParameters(GetSpecificParameters());

            return parameters;
        }

    }
}
