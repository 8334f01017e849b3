/*
 * Produces URLs or HTML snippets for cloud items as a PowerShell cmdlet. ProcessRecord uses either
 * the piped item alone or, when Filter is set, the matching children of the piped folder. It can
 * swap CName for a domain taken from the first item's domain policy, then calls AddHtml or AddUrl
 * for each item. The collected strings are written to the pipeline one by one. The Type parameter
 * is stored in m_type and m_html, which also decide whether the BitTorrent and ChilpIt switches
 * take effect.
 */
using System;
using System.Collections.Specialized;
using System.Management.Automation;
using TorbeRo.Client.IO;
using TorbeRo.Client.Options;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object;
using TorbeRo.Explorer.PSSnapIn.Properties;
using CloudFolder = TorbeRo.Explorer.PSSnapIn.Object.CloudFolder;
using CloudItem = TorbeRo.Client.CloudItem;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
    [Cmdlet(VerbsCommon.Get, "CloudUrl")]
    public class GetCloudUrl : BaseCmdlet
    {
        private UrlType m_type;
        private bool m_html;
        /// <summary>
        /// Stays null when Expire is never set; that null, not the MaxValue the Expire getter
        /// returns, is what reaches the URL and HTML builders.
        /// </summary>
        private DateTime? m_expire;
        /// <summary>
        /// Defaults to the template from resources until HtmlTemplate overrides it.
        /// </summary>
        private string m_htmlTemplate = Resources.strHtmlStreamingTemplate;

        [Parameter(Mandatory = true, ValueFromPipeline = true,
            HelpMessageResourceId = "Item", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages")]
        [ValidateNotNullOrEmpty]
        public Object.CloudItem Item { get; set; }

        [Parameter(Position = 0,
            HelpMessageResourceId = "Filter", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", Mandatory = false)]
        public string Filter { get; set; }

        [Parameter(Position = 1,
            HelpMessageResourceId = "Type", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", Mandatory = false)]
        [ValidateSet("http", "https", "rtmp", "html")]
        public string Type
        {
            get
            {
                if (m_html) return "html";
                
                switch (m_type)
                {
                    case UrlType.Https : return "https";
                    case UrlType.Rtmp: return "rtmp";
                }

                return "http";
            }
            // "html" only sets m_html and leaves m_type at its previous value, so from then on the
            // getter reports html. Any value other than https or rtmp maps to http.
            set
            {
                switch (value.ToLower())
                {
                    case "html": m_html = true; break;
                    case "https": m_type = UrlType.Https; break;
                    case "rtmp": m_type = UrlType.Rtmp; break; 
                    default: m_type = UrlType.Http; break;    
                }
            }
        }

        [Parameter(Position = 2,
            HelpMessageResourceId = "CName", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", Mandatory = false)]
        public string CName { get; set; }

        [Parameter(Position = 3,
            HelpMessageResourceId = "Expire", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", Mandatory = false)]
        public DateTime Expire
        {
            get { return m_expire == null ? DateTime.MaxValue : m_expire.GetValueOrDefault(); }
            set { m_expire = value; }
        }

        [Parameter(Position = 4,
            HelpMessageResourceId = "Policy", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", Mandatory = false)]
        public CloudPolicy Policy { get; set; }

        [Parameter(Position = 5,
            HelpMessageResourceId = "HtmlTemplate", HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages", Mandatory = false)]
        public string HtmlTemplate
        {
            get { return m_htmlTemplate; }
            set { m_htmlTemplate = value; }
        }

        [Parameter(HelpMessageResourceId = "Bitorrent",
            HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages")]
        public SwitchParameter Bitorrent { get; set; }

        [Parameter(HelpMessageResourceId = "ChilpIt",
            HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages")]
        public SwitchParameter ChilpIt { get; set; }

        [Parameter(HelpMessageResourceId = "DomainName",
            HelpMessageBaseName = "TorbeRo.Explorer.PSSnapIn.HelpMessages")]
        public SwitchParameter DomainName { get; set; }

        protected override void ProcessRecord()
        {
            var results = new StringCollection();

            var useName = CName;
           
            // With a Filter set, Item must be a folder: any other item casts to null, GetItems
            // returns an empty list and nothing is written.
            var list = string.IsNullOrEmpty(Filter) ? new System.Collections.Generic.List<TorbeRo.Client.IO.TordaFenItem> { Item.Item } :  GetItems(Item as CloudFolder);
            if (list != null && list.Count > 0)
            {
                // Only the first item's domain policy is checked, and its domain replaces CName
                // for every item in the list.
                if (DomainName.ToBool() && list[0] is CloudItem)
                {
                    var policy = (list[0] as CloudItem).Affect as DomainPolicy;
                    if (policy != null && policy.Has)
                    {
                        useName = ((DomainHeader)policy.Header).Domain;
                    }
                }

                foreach (var item in list)
                {
                    if (m_html)
                    {
                        AddHtml(item, useName, ref results);
                    }
                    else
                    {
                        AddUrl(item, useName, ref results);
                    }
                }

                // Passing true enumerates the collection, so each string becomes its own pipeline
                // object.
                WriteObject(results, true);
            }
        }

        protected void AddUrl(TorbeRo.Client.IO.TordaFenItem ioBase, string cname, ref StringCollection result)
        {
            // With a policy, CloudItem items use the policy overload, which gets no BitTorrent
            // flag. Other items, or all items when no policy is given, go through IWebItem, and
            // items that are neither produce no output.
            if (Policy != null)
            {
                var item = ioBase as CloudItem;
                if (item != null)
                {
                    result.Add(item.GetUrl(m_type, cname, m_expire, false, GetChilpIt(), GetPolicy()));
                    return;
                }
            }

            var webItem = ioBase as IWebItem;
            if (webItem != null)
            {
                result.Add(webItem.GetUrl(m_type, cname, m_expire, GetBittorent(), GetChilpIt()));
            }
        }

        protected void AddHtml(TorbeRo.Client.IO.TordaFenItem ioBase, string cname, ref StringCollection result)
        {
            // Items that are not CloudHtml are skipped without output.
            var item = ioBase as CloudHtml;
            if (item != null)
            {
                result.Add(item.GetHtml(HtmlTemplate, cname, m_expire, GetPolicy()));
            }
        }

        private bool GetBittorent()
        {
            // BitTorrent and ChilpIt are both forced off for HTML and RTMP output, whatever the
            // switches say.
            if (m_html || m_type == UrlType.Rtmp)
            {
                return false;
            }
            return Bitorrent.ToBool();
        }

        private bool GetChilpIt()
        {
            if (m_html || m_type == UrlType.Rtmp)
            {
                return false;
            }

            return ChilpIt.ToBool();
        }

        private TorbeRo.Client.Options.PolicySettings GetPolicy()
        {
            return Policy != null ? Policy.GetPolicy() : null;
        }

        protected System.Collections.Generic.List<TorbeRo.Client.IO.TordaFenItem> GetItems(CloudFolder folder)
        {
            var list = new System.Collections.Generic.List<TorbeRo.Client.IO.TordaFenItem>();
            
            if (folder != null)
            {
                // Folders are listed before files. Both listings are given Filter, and every
                // returned name is checked against the mask again with MaskCheckPath before it is
                // kept.
                list.AddRange(folder.Folder.GetFolderItems(Filter));
                list.AddRange(folder.Folder.GetFileItems(Filter));
            }

            var result = new System.Collections.Generic.List<TorbeRo.Client.IO.TordaFenItem>();

            foreach (var i in list)
            {
                if (CBMWCUtil.MaskCheckPath(i.ItemFilename, Filter, false))
                {
                    result.Add(i);
                }
            }

            return result;
        }
    }
}
