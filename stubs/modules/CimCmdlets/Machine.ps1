# Stand-in machine for the CIM module and smartctl.exe: the machine description is
# $env:MONGOOSE_STUB_MACHINE or stubs/machine.json. What a run changes (devices enabled or disabled,
# disks offline, the new-disk policy, self-tests) goes to a copy, $env:MONGOOSE_STUB_STATE or
# mongoose-stub-<description name> in the temporary folder; delete that copy to start afresh.

function Get-StubMachinePath {
    if ($env:MONGOOSE_STUB_MACHINE) { return $env:MONGOOSE_STUB_MACHINE }
    Join-Path $PSScriptRoot '../../machine.json'
}

function Get-StubStatePath {
    if ($env:MONGOOSE_STUB_STATE) { return $env:MONGOOSE_STUB_STATE }
    Join-Path ([IO.Path]::GetTempPath()) ('mongoose-stub-' + (Split-Path -Leaf (Get-StubMachinePath)))
}

function Read-StubMachine {
    $path = Get-StubStatePath
    if (-not (Test-Path $path)) { $path = Get-StubMachinePath }
    Get-Content -Raw $path | ConvertFrom-Json
}

function Save-StubMachine($machine) {
    $machine | ConvertTo-Json -Depth 8 | Set-Content -Path (Get-StubStatePath)
}

# Sets a property whether or not the description already has it.
function Set-StubValue($target, [string]$name, $value) {
    $target | Add-Member -NotePropertyName $name -NotePropertyValue $value -Force
}
