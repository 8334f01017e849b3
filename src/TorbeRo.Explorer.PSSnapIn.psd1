@{
    RootModule = 'TorbeRo.Explorer.PSSnapIn.dll'
    ModuleVersion = '1.0.0'
    GUID = '6b1f3c2e-8d4a-4e5b-9f7c-2a1d0e3b5c48'
    Author = 'TordaFen Lab Inc'
    Description = 'TordaFen Explorer snap-in for PowerShell'
    PowerShellVersion = '7.0'
    FormatsToProcess = @('TorbeRo.Explorer.PSSnapIn.dll.Formats.ps1xml')
    CmdletsToExport = '*'
}
