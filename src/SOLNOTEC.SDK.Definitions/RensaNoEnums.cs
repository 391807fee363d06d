/*
 * Declares the enum types exposed to the Crestron device-driver entity model, where each is
 * identified by the id in its EntityDataType attribute. Members take their default underlying
 * values, counting from 0 in declared order.
 */
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

namespace SOLNOTEC.SDK.Definitions
{
  [EntityDataType(Id = "crestron:DeviceUxCategory")]
  public enum DeviceUxCategory
  {
    /// <summary>
    /// Because values follow declaration order, Other is 0 and Hvac is 8; inserting or reordering
    /// members shifts any integer already stored or sent.
    /// </summary>
    Other,
    Fan,
    Light,
    Shade,
    Lock,
    Outlet,
    Sensor,
    Fireplace,
    Hvac
  }

  [EntityDataType(Id = "lightType:Variant")]
  public enum LightTypeVariant
  {
    Dimmer,   // the light always publishes its dimmer (lightDimmer:*)
    Switch
  }

  [EntityDataType(Id = "lightTunable:TuningMode")]
  public enum LightTunableTuningMode
  {
    Color,
    White
  }

  [EntityDataType(Id = "entry:State")]
  public enum EntryState
  {
    /// <summary>
    /// The order gives Closed 0, Open 1, Opening 2 and Closing 3. The settled states come first, so
    /// a transitional state is never 0.
    /// </summary>
    Closed,
    Open,
    Opening,
    Closing
  }

  [EntityDataType(Id = "entry:Error")]
  public enum EntryError
  {
    Obstructed
  }

  [EntityDataType(Id = "lock:State")]
  public enum LockState
  {
    Locked,
    Unlocked,
    Locking,
    Unlocking
  }

  [EntityDataType(Id = "lock:EventType")]
  public enum LockEventType
  {
    Locked,
    Unlocked,
    LockedRemotely,
    UnlockedRemotely
  }

  [EntityDataType(Id = "lock:ErrorCode")]
  public enum LockErrorCode
  {
    None
  }

  [EntityDataType(Id = "entryUserManagement:ErrorCode")]
  public enum EntryUserManagementErrorCode
  {
    None
  }

  [EntityDataType(Id = "entryUserManagement:AccessType")]
  public enum EntryUserManagementAccessType
  {
    Always
  }
}
