# Installs the IZ Organize Pro panel for this user: copies the extension into Adobe CEP's extensions folder,
# backs up a previous version outside it, and lets CEP load the unsigned extension. Run by the setup.
$ErrorActionPreference = 'Stop'
try {
    $id = 'com.calriria.izorganizepro'
    $cep = Join-Path ([Environment]::GetFolderPath('ApplicationData', 'Create')) 'Adobe/CEP'
    $target = Join-Path $cep "extensions/$id"
    New-Item -ItemType Directory -Force -Path (Join-Path $cep 'extensions') | Out-Null
    if (Test-Path $target) {
        $backup = Join-Path $cep ('IZOrganize-backup-' + (Get-Date -Format 'yyyyMMdd-HHmmssfff'))
        Move-Item -LiteralPath $target -Destination $backup
        Write-Output "Previous version backed up to $backup"
    }
    Copy-Item -LiteralPath (Join-Path $PSScriptRoot $id) -Destination $target -Recurse
    if (Test-Path 'HKCU:\Software') { foreach ($csxs in 9..12) { $key = "HKCU:\Software\Adobe\CSXS.$csxs"; New-Item -Path $key -Force | Out-Null; Set-ItemProperty -Path $key -Name PlayerDebugMode -Value '1' } }
} catch {
    [Console]::Error.WriteLine('IZ Organize could not be installed: ' + $_.Exception.Message)
    exit 1
}
