# Stand-in for Windows CIM (the CimCmdlets module) over a described machine, for the classes and
# methods the helper's scripts use. The SMART classes carry the 512-byte VendorSpecific tables
# Windows gives, built from the description's attribute rows, so the helper parses real layouts.
. $PSScriptRoot/Machine.ps1

function New-StubInstance([string]$Namespace, [string]$ClassName, [hashtable]$Properties) {
    # CimClass names the class as Windows prints it, so Invoke-CimMethod knows what it was given.
    $instance = [pscustomobject]$Properties
    $instance | Add-Member -NotePropertyName CimClass -NotePropertyValue "${Namespace}:$ClassName"
    $instance
}

# Entries of 12 bytes from offset 2, after a 2-byte revision; $Write fills one entry.
function New-SmartTable($Attributes, [scriptblock]$Write) {
    $table = [byte[]]::new(512)
    $table[0] = 0x10
    $offset = 2
    foreach ($attribute in $Attributes) {
        & $Write $table $offset $attribute
        $offset += 12
    }
    , $table
}

function Get-CimInstance {
    [CmdletBinding()]
    param(
        [Parameter(Mandatory, Position = 0)][string]$ClassName,
        [string]$Namespace = 'root/cimv2'
    )
    $machine = Read-StubMachine
    $enabled = @($machine.disks | Where-Object enabled)
    $ata = @($enabled | Where-Object interface -EQ 'ATA')
    switch ($Namespace.Replace('\', '/') + '/' + $ClassName) {
        'root/cimv2/Win32_PnPEntity' {
            foreach ($disk in $machine.disks) {
                New-StubInstance root/cimv2 Win32_PnPEntity @{ PNPDeviceID = $disk.pnpDeviceId; Name = $disk.model; ConfigManagerErrorCode = [uint32]$(if ($disk.enabled) { 0 } else { 22 }) }
            }
        }
        'root/cimv2/Win32_DiskDrive' {
            foreach ($disk in $enabled) {
                New-StubInstance root/cimv2 Win32_DiskDrive @{ Index = [uint32]$disk.index; PNPDeviceID = $disk.pnpDeviceId; Model = $disk.model; SerialNumber = $disk.serial }
            }
        }
        'root/wmi/MSStorageDriver_ATAPISmartData' {
            foreach ($disk in $ata) {
                $table = New-SmartTable $disk.attributes {
                    param($table, $offset, $row)
                    $table[$offset] = $row.id
                    $table[$offset + 1] = $row.flags -band 0xFF
                    $table[$offset + 2] = $row.flags -shr 8
                    $table[$offset + 3] = $row.current
                    $table[$offset + 4] = $row.worst
                    for ($i = 0; $i -lt 6; $i++) { $table[$offset + 5 + $i] = ([uint64]$row.raw -shr (8 * $i)) -band 0xFF }
                }
                New-StubInstance root/wmi MSStorageDriver_ATAPISmartData @{ InstanceName = $disk.pnpDeviceId + '_0'; Active = $true; VendorSpecific = $table }
            }
        }
        'root/wmi/MSStorageDriver_FailurePredictThresholds' {
            foreach ($disk in $ata) {
                $table = New-SmartTable $disk.attributes {
                    param($table, $offset, $row)
                    $table[$offset] = $row.id
                    $table[$offset + 1] = $row.threshold
                }
                New-StubInstance root/wmi MSStorageDriver_FailurePredictThresholds @{ InstanceName = $disk.pnpDeviceId + '_0'; Active = $true; VendorSpecific = $table }
            }
        }
        'root/wmi/MSStorageDriver_FailurePredictStatus' {
            foreach ($disk in $ata) {
                New-StubInstance root/wmi MSStorageDriver_FailurePredictStatus @{ InstanceName = $disk.pnpDeviceId + '_0'; Active = $true; PredictFailure = [bool]$disk.predictFailure; Reason = [uint32]0 }
            }
        }
        'root/Microsoft/Windows/Storage/MSFT_Disk' {
            foreach ($disk in $enabled) {
                New-StubInstance root/Microsoft/Windows/Storage MSFT_Disk @{ Number = [uint32]$disk.index; FriendlyName = $disk.model; SerialNumber = $disk.serial; IsOffline = [bool]$disk.offline }
            }
        }
        'root/Microsoft/Windows/Storage/MSFT_StorageSetting' {
            New-StubInstance root/Microsoft/Windows/Storage MSFT_StorageSetting @{ NewDiskPolicy = [uint16]$machine.newDiskPolicy }
        }
        default { Write-Error "Invalid class: $Namespace/$ClassName" }
    }
}

function Invoke-CimMethod {
    [CmdletBinding()]
    param(
        [Parameter(ValueFromPipeline)]$InputObject,
        [string]$ClassName,
        [string]$Namespace = 'root/cimv2',
        [Parameter(Mandatory)][string]$MethodName,
        [hashtable]$Arguments = @{}
    )
    process {
        $machine = Read-StubMachine
        if ($InputObject) { $ClassName = ($InputObject.CimClass -split ':')[-1] }
        switch ("$ClassName.$MethodName") {
            { $_ -in 'Win32_PnPEntity.Enable', 'Win32_PnPEntity.Disable' } {
                $disk = $machine.disks | Where-Object pnpDeviceId -EQ $InputObject.PNPDeviceID
                $disk.enabled = $MethodName -eq 'Enable'
                # A disk that arrives while the policy is OfflineAll (3) arrives offline.
                if ($disk.enabled) { Set-StubValue $disk offline ($machine.newDiskPolicy -eq 3) }
            }
            'MSFT_Disk.Offline' {
                $disk = $machine.disks | Where-Object { $_.enabled -and $_.index -eq $InputObject.Number }
                Set-StubValue $disk offline $true
            }
            'MSFT_StorageSetting.Set' {
                if ($Arguments.ContainsKey('NewDiskPolicy')) { $machine.newDiskPolicy = [int]$Arguments.NewDiskPolicy }
            }
            default { throw "Method $MethodName is not supported by $ClassName." }
        }
        Save-StubMachine $machine
        [pscustomobject]@{ ReturnValue = [uint32]0 }
    }
}

Export-ModuleMember -Function Get-CimInstance, Invoke-CimMethod
