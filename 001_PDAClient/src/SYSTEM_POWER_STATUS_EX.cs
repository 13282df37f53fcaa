/// <summary>
/// Groups AC-line, main-battery and backup-battery status values as bytes and uints, with reserved
/// bytes between the groups.
/// </summary>
public struct SYSTEM_POWER_STATUS_EX
{
  public byte ACLineStatus;
  public byte BatteryFlag;
  public byte BatteryLifePercent;
  public byte Reserved1;
  public uint BatteryLifeTime;
  public uint BatteryFullLifeTime;
  public byte Reserved2;
  public byte BackupBatteryFlag;
  public byte BackupBatteryLifePercent;
  public byte Reserved3;
  public uint BackupBatteryLifeTime;
  public uint BackupBatteryFullLifeTime;
}
