/*
 * Declares the entity data types (access results, schedules, time windows, users, level
 * transitions, lock events and managed-device details) that the driver exchanges through the SDK
 * entity model. Each class is tagged with an EntityDataType id, and only members marked
 * EntityProperty carry that attribute. Most types are filled once through their constructor and
 * expose private setters, so a value is fixed after creation. EntryUserManagementUser is the
 * exception, with public setters and a separate user code kept outside its attributed properties.
 * No constructor validates or copies its arguments.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Definitions
{
  /// <summary>
  /// Pairs the id of a newly added user with the error code for the attempt, stored exactly as
  /// passed, including null ids.
  /// </summary>
  [EntityDataType(Id = "entryUserManagement:AddUserResult")]
  public class EntryUserManagementAddUserResult
  {
    [EntityProperty]
    public string UserId { get; private set; }

    [EntityProperty]
    public EntryUserManagementErrorCode ErrorCode { get; private set; }

    public EntryUserManagementAddUserResult(string userId, EntryUserManagementErrorCode errorCode)
    {
      UserId = userId;
      ErrorCode = errorCode;
    }
  }

  /// <summary>
  /// Groups the access type with an optional weekly schedule and a time interval; nothing requires
  /// either of the last two to be set.
  /// </summary>
  [EntityDataType(Id = "entryUserManagement:Schedule")]
  public class EntryUserManagementSchedule
  {
    [EntityProperty]
    public EntryUserManagementAccessType AccessType { get; private set; }

    [EntityProperty]
    public EntryUserManagementWeeklyAccessTime WeeklyAccessSchedule { get; private set; }

    [EntityProperty]
    public EntryUserManagementTimeInterval TimeInterval { get; private set; }

    public EntryUserManagementSchedule(EntryUserManagementAccessType accessType, EntryUserManagementWeeklyAccessTime weeklyAccessSchedule, EntryUserManagementTimeInterval timeInterval)
    {
      AccessType = accessType;
      WeeklyAccessSchedule = weeklyAccessSchedule;
      TimeInterval = timeInterval;
    }
  }

  /// <summary>
  /// Start and stop are kept as raw strings, with no parsing and no check that start comes before
  /// stop.
  /// </summary>
  [EntityDataType(Id = "entryUserManagement:TimeInterval")]
  public class EntryUserManagementTimeInterval
  {
    [EntityProperty]
    public string StartTime { get; private set; }

    [EntityProperty]
    public string StopTime { get; private set; }

    public EntryUserManagementTimeInterval(string startTime, string stopTime)
    {
      StartTime = startTime;
      StopTime = stopTime;
    }
  }

  /// <summary>
  /// Unlike the other types here, these properties have public setters, so the driver can change a
  /// user after construction.
  /// </summary>
  [EntityDataType(Id = "entryUserManagement:User")]
  public class EntryUserManagementUser
  {
    [EntityProperty]
    public string UserId { get; set; }

    [EntityProperty]
    public string Name { get; set; }

    [EntityProperty]
    public bool Enabled { get; set; }

    [EntityProperty]
    public EntryUserManagementSchedule AccessSchedule { get; set; }

    /// <summary>
    /// Has no EntityProperty attribute and is read and written only through the internal methods
    /// below, so code outside this assembly cannot reach it.
    /// </summary>
    private string userCode;

    internal string getUserCode()
    {
      return userCode;
    }
    internal void setUserCode(string value)
    {
      userCode = value;
    }

    public EntryUserManagementUser(string userId, string name, bool enabled, EntryUserManagementSchedule accessSchedule)
    {
      this.UserId = userId;
      this.Name = name;
      this.Enabled = enabled;
      this.AccessSchedule = accessSchedule;
    }
  }

  /// <summary>
  /// Days plus a start and stop offset in minutes; the longs are not range-checked, so negative
  /// values or values past one day pass through unchanged.
  /// </summary>
  [EntityDataType(Id = "entryUserManagement:WeeklyAccessTime")]
  public class EntryUserManagementWeeklyAccessTime
  {
    [EntityProperty]
    public ICollection<DayOfWeek> ActiveDays { get; private set; }

    [EntityProperty]
    public long StartTimeInMinutes { get; private set; }

    [EntityProperty]
    public long StopTimeInMinutes { get; private set; }

    public EntryUserManagementWeeklyAccessTime(ICollection<DayOfWeek> activeDays, long startTimeInMinutes, long stopTimeInMinutes)
    {
      // Keeps the caller's collection reference, so later changes to that collection show up in
      // ActiveDays.
      ActiveDays = activeDays;
      StartTimeInMinutes = startTimeInMinutes;
      StopTimeInMinutes = stopTimeInMinutes;
    }
  }

  [EntityDataType(Id = "crestron:LevelTransition")]
  public class LevelTransition
  {
    [EntityProperty]
    public double Target { get; private set; }

    [EntityProperty]
    public long Duration { get; private set; }

    /// <summary>
    /// Nullable, so a transition can be built with only a target and duration and no explicit
    /// starting level.
    /// </summary>
    [EntityProperty]
    public double? Start { get; private set; }

    public LevelTransition(double target, long duration, double? start)
    {
      Target = target;
      Duration = duration;
      Start = start;
    }
  }

  [EntityDataType(Id = "lock:Event")]
  public class LockEvent
  {
    /// <summary>
    /// The event kind, with an optional id of the user involved, stored as given.
    /// </summary>
    [EntityProperty]
    public LockEventType EventType { get; private set; }

    [EntityProperty]
    public string AssociatedUserId { get; private set; }

    public LockEvent(LockEventType eventType, string associatedUserId)
    {
      EventType = eventType;
      AssociatedUserId = associatedUserId;
    }
  }

  [EntityDataType(Id = "platform:ManagedDevice")]
  public class PlatformManagedDevice
  {
    /// <summary>
    /// Device category plus descriptive strings; none are checked for null or empty.
    /// </summary>
    [EntityProperty]
    public DeviceUxCategory UxCategory { get; private set; }

    [EntityProperty]
    public string Name { get; private set; }

    [EntityProperty]
    public string Manufacturer { get; private set; }

    [EntityProperty]
    public string Model { get; private set; }

    [EntityProperty]
    public string SerialNumber { get; private set; }

    public PlatformManagedDevice(DeviceUxCategory uxCategory, string name, string manufacturer, string model, string serialNumber)
    {
      UxCategory = uxCategory;
      Name = name;
      Manufacturer = manufacturer;
      Model = model;
      SerialNumber = serialNumber;
    }
  }
}
