# Stand-in for smartctl -j and the drives' self-tests, over the machine description (see
# modules/CimCmdlets/Machine.ps1). Answers "-j -t short|long|abort DEVICE" and "-j -a DEVICE" for
# \\.\PhysicalDriveN in smartctl's JSON. A started test runs a few seconds, then ends with
# "completed without error" or the disk's selfTestFailure text, which is also its last result
# before any test is started.
. $PSScriptRoot/modules/CimCmdlets/Machine.ps1

$seconds = @{ short = 6; long = 30 }
$device = $args[-1]
$machine = Read-StubMachine
$disk = if ($device -match '^\\\\\.\\PhysicalDrive(\d+)$') { $machine.disks | Where-Object { $_.enabled -and $_.index -eq [int]$Matches[1] } | Select-Object -First 1 }
$result = [ordered]@{ json_format_version = @(1, 0); smartctl = [ordered]@{ version = @(7, 4); argv = @('smartctl') + $args; exit_status = 0 } }

function Complete([int]$status) {
    $result.smartctl.exit_status = $status
    $result | ConvertTo-Json -Depth 6
    exit $status
}

if (-not $disk) {
    $result.smartctl.messages = @([ordered]@{ string = "Smartctl open device: $device failed: No such device"; severity = 'error' })
    Complete 2
}

$result.device = [ordered]@{ name = $device; protocol = $(if ($disk.interface -eq 'NVMe') { 'NVMe' } else { 'ATA' }) }
$result.model_name = $disk.model
$result.serial_number = $disk.serial

if ($args[1] -eq '-t') {
    Set-StubValue $disk selfTest ([pscustomobject]@{ kind = $args[2]; startedAt = [DateTimeOffset]::UtcNow.ToUnixTimeMilliseconds() })
    Save-StubMachine $machine
    Complete 0
}

$test = $disk.selfTest
$left = if ($test -and $seconds.ContainsKey($test.kind)) { 1 - ([DateTimeOffset]::UtcNow.ToUnixTimeMilliseconds() - $test.startedAt) / 1000 / $seconds[$test.kind] } else { 0 }
if ($disk.interface -eq 'NVMe') {
    $operation = if ($left -le 0) { [ordered]@{ value = 0; string = 'No self-test in progress' } }
        elseif ($test.kind -eq 'short') { [ordered]@{ value = 1; string = 'Short self-test in progress' } }
        else { [ordered]@{ value = 2; string = 'Extended self-test in progress' } }
    $result.nvme_self_test_log = [ordered]@{ current_self_test_operation = $operation }
    if ($left -gt 0) { $result.nvme_self_test_log.current_self_test_completion_percent = [int](100 * (1 - $left)) }
    Complete 0
}

$status = if ($left -gt 0) {
    $remaining = [int][Math]::Ceiling($left * 10) * 10
    [ordered]@{ value = 240 + $remaining / 10; string = "in progress, $remaining% remaining"; remaining_percent = $remaining }
}
elseif ($test.kind -eq 'abort') { [ordered]@{ value = 16; string = 'aborted by host' } }
elseif ($disk.selfTestFailure) { [ordered]@{ value = 121; string = $disk.selfTestFailure } }
else { [ordered]@{ value = 0; string = 'completed without error' } }
$result.ata_smart_data = [ordered]@{ self_test = [ordered]@{ status = $status } }
Complete 0
