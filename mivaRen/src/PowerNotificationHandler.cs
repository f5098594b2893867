/*
 * Subscribes a message queue to power events, then, each time it is notified, drains that queue
 * and unpacks each message into a power-broadcast record to act on. RegisterForNotifications hands
 * mIPCQ.Queue to Win32, and HandleSystemNotificationEvent reads from the same mIPCQ. Only a
 * transition message whose flags include the on state does more than log: it reports "poweron" to
 * AppStatus. Any exception while reading or parsing ends the drain and is logged, not rethrown.
 */
using System;
using System.Collections.Generic;

using ThruputAssembly;
using VeltaLio; //for iPPIPCQueue class
using taltaFen;

namespace mivaRen
{
    public class PowerNotificationHandler : SystemNotificationHandler
    {
        public PowerNotificationHandler(SystemNotificationThread iSysNtfThread, string queueName)
            : base(iSysNtfThread, queueName)
        {

        }
        public override void RegisterForNotifications()
        {
            // The four event kinds are OR'd into one mask, so a single request covers every kind
            // the handler later branches on.
            Win32.RequestPowerNotifications(mIPCQ.Queue, Win32.PowerEventType.PBT_POWERSETTINGCHANGE | Win32.PowerEventType.PBT_POWERSTATUSCHANGE | Win32.PowerEventType.PBT_RESUME | Win32.PowerEventType.PBT_TRANSITION);
        }
        public override void UnregisterForNotifications()
        {
        }
        public override void HandleSystemNotificationEvent(object sender, String arg)
        {
            DebugLogger.SLogLine(this, 1, "Start HandleSystemNotificationEvent");
            try
            {
                byte[] data = null;
                // Reads until IPCReadMessage returns null, so one notification processes every
                // message queued by then, not just one.
                while ((data = mIPCQ.IPCReadMessage()) != null)
                {
                    DebugLogger.SLogLine(this, 5, "reading message");

                    Win32.POWER_BROADCAST powerBroadcast = new Win32.POWER_BROADCAST();
                    // Fixed layout: bytes 0–3 are the event type, 4–7 the state flags, 8–11 the
                    // length, and everything from byte 12 becomes SystemPowerState as
                    // dash-separated hex text (bytes 0x41,0x42 give "41-42"). A message too short
                    // for these offsets makes BitConverter throw, which lands in the catch below.
                    powerBroadcast.Message = (Win32.PowerEventType)BitConverter.ToInt32(data, 0);
                    powerBroadcast.Flags = (Win32.PowerState)BitConverter.ToInt32(data, 4);
                    powerBroadcast.Length = BitConverter.ToInt32(data, 8);
                    powerBroadcast.SystemPowerState = BitConverter.ToString(data, 12);

                    // Branches are tested in this order and only the first match runs, so a
                    // message carrying both the transition and resume bits is handled as a
                    // transition.
                    if ((powerBroadcast.Message & Win32.PowerEventType.PBT_TRANSITION) == Win32.PowerEventType.PBT_TRANSITION)
                    {//A power management event has been broadcast to the system.
                        DebugLogger.SLogLine(this, 5, "received power_broadcast message");
                        // The flag checks are ordered too; flags holding both the on and idle bits
                        // report only power-on.
                        if ((powerBroadcast.Flags & Win32.PowerState.POWER_STATE_ON) == Win32.PowerState.POWER_STATE_ON)
                        {
                            DebugLogger.SLogLine(this, 5, "received POWER_STATE_ON notification");
                            // This is the only branch with an effect outside the log; the others
                            // record the state at level 20.
                            AppStatus.SSetSystemNotification("poweron", null);
                        }
                        else if ((powerBroadcast.Flags & Win32.PowerState.POWER_STATE_OFF) == Win32.PowerState.POWER_STATE_OFF)
                        {
                            DebugLogger.SLogLine(this, 20, "received POWER_STATE_OFF notification");
                        }
                        else if ((powerBroadcast.Flags & Win32.PowerState.POWER_STATE_CRITICAL) == Win32.PowerState.POWER_STATE_CRITICAL)
                        {
                            DebugLogger.SLogLine(this, 20, "received POWER_STATE_CRITICAL notification");
                        }
                        else if ((powerBroadcast.Flags & Win32.PowerState.POWER_STATE_BOOT) == Win32.PowerState.POWER_STATE_BOOT)
                        {
                            DebugLogger.SLogLine(this, 20, "received POWER_STATE_BOOT notification");
                        }
                        else if ((powerBroadcast.Flags & Win32.PowerState.POWER_STATE_IDLE) == Win32.PowerState.POWER_STATE_IDLE)
                        {
                            DebugLogger.SLogLine(this, 20, "received POWER_STATE_IDLE notification");
                        }
                        else if ((powerBroadcast.Flags & Win32.PowerState.POWER_STATE_SUSPEND) == Win32.PowerState.POWER_STATE_SUSPEND)
                        {
                            DebugLogger.SLogLine(this, 20, "received POWER_STATE_SUSPEND notification");
                        }
                        else if ((powerBroadcast.Flags & Win32.PowerState.POWER_STATE_RESET) == Win32.PowerState.POWER_STATE_RESET)
                        {
                            DebugLogger.SLogLine(this, 20, "received POWER_STATE_RESET notification");
                        }
                    }
                    else if ((powerBroadcast.Message & Win32.PowerEventType.PBT_RESUME) == Win32.PowerEventType.PBT_RESUME)
                    {//The device has resumed operation after being suspended.

                    }
                    else if ((powerBroadcast.Message & Win32.PowerEventType.PBT_POWERSTATUSCHANGE) == Win32.PowerEventType.PBT_POWERSTATUSCHANGE)
                    {//The power status has changed.

                    }
                    else if ((powerBroadcast.Message & Win32.PowerEventType.PBT_POWERSETTINGCHANGE) == Win32.PowerEventType.PBT_POWERSETTINGCHANGE)
                    {//The system has changed the power setting as assigned by the user or device state.
                    }
                }
            }
            catch (Exception e)
            {
                // Reaching here stops the while loop, so messages after the failing one are not
                // read in this call.
                DebugLogger.SLogError(this, 0, "HandleSystemNotificationEvent threw");
                DebugLogger.SLogError(this, 0, "  exception message = " + e.Message);
            }
        }
    }
}
