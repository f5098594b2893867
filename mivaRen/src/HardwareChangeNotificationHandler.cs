/*
 * Watches one device class for hardware changes and turns them into an app-wide notification.
 * RegisterForNotifications asks Win32 to post device messages for the stream class GUID into the
 * base class's queue, so it must run before any messages arrive. HandleSystemNotificationEvent
 * empties that queue and logs the attach state and device name of each stream-class message. If at
 * least one was seen, it raises a single "hardwarechange" system notification.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

using SQMAssembly;
using taltaFen;
using VeltaLio;

namespace mivaRen
{
	public class HardwareChangeNotificationHandler: SystemNotificationHandler
	{
		private static Guid DEVCLASS_CARDSERV = new Guid("{6BEAB08A-8914-42fd-B33F-61968B9AAB32}");
		private static Guid PMCLASS_GENERIC_DEVICE = new Guid("{A32942B7-920C-486b-B0E6-92A702A99B35}");
		private static Guid PMCLASS_NDIS_MINIPORT = new Guid("{98C5250D-C29A-4985-AE5F-AFE5367E5006}");
		private static Guid PMCLASS_BLOCK_DEVICE = new Guid("{8DD679CE-8AB4-43c8-A14A-EA4963FAA715}");
		private static Guid PMCLASS_DISPLAY = new Guid("{EB91C7C9-8BF6-4a2d-9AB8-69724EED97D1}");
		private static Guid DEVCLASS_STREAM			= new Guid("{f8a6ba98-087a-43ac-a9d8-b7f13c5bae31}");

		public HardwareChangeNotificationHandler(SystemNotificationThread iSysNtfThread, string queueName): base(iSysNtfThread, queueName)
		{
		}

		public override void RegisterForNotifications()
		{
			// The GUID goes in its 16-byte form, and the handler rebuilds the GUID from the same
			// 16 bytes of each message, so the comparison can match.
			Byte[] lBuffer = DEVCLASS_STREAM.ToByteArray();
			Win32.RequestDeviceNotifications(lBuffer, mIPCQ.Queue, 0);
		}

		public override void UnregisterForNotifications()
		{
		}

		public override void HandleSystemNotificationEvent(object sender, string arg)
		{
			DebugLogger.SLogLine(this, DebugLogger.eDebugDetailLevel.eDetailedDebug, "Start HandleSystemNotificationEvent");
			try {
                byte[] msg = null;
                bool found = false;
                // Reading continues until the queue returns null, so one call handles every
                // message queued so far.
                while ((msg = mIPCQ.IPCReadMessage()) != null)
                {
                    // The code reads the class GUID from bytes 0-15, an Int32 attach flag from
                    // bytes 20-23 and the name from byte 28 on, so messages of 28 bytes or fewer
                    // are skipped.
                    if (msg.Length > 28)
                    {
                        DebugLogger.SLogLine(this, DebugLogger.eDebugDetailLevel.ePacketDebug, "reading message");
                        Win32.DEVDETAIL devInfo = new Win32.DEVDETAIL();
                        byte[] devclass_guid_bytes = new byte[16];
                        int i;

                        for (i = 0; i < 16; i++)
                            devclass_guid_bytes[i] = msg[i];

                        Guid devclass_guid = new Guid(devclass_guid_bytes);

                        if (devclass_guid == DEVCLASS_STREAM) {
                            found = true;
                            DebugLogger.SLogLine(this, DebugLogger.eDebugDetailLevel.ePacketDebug,
                                "Detected stream-class hardware change");
                            // Zero means detached and any other value means attached.
                            devInfo.attached = BitConverter.ToInt32(msg, 20);
                            DebugLogger.SLogLine(this, DebugLogger.eDebugDetailLevel.ePacketDebug,
                                devInfo.attached == 0 ? "Device detached" : "Device attached");

                            char[] name_chars = new Char[128];

                            // The name is read as two-byte chars from offset 28 up to the first
                            // NUL, so the third char comes from bytes 32-33. The loop leaves i as
                            // the name length without the terminator.
                            for (i = 0; (name_chars[i] = BitConverter.ToChar(msg, 28 + i * 2)) != '\0'; i++) ;
                            devInfo.name = new string(name_chars, 0, i);
                            DebugLogger.SLogLine(this, DebugLogger.eDebugDetailLevel.ePacketDebug,
                               "Device name: " + devInfo.name);
                        }
                    }
                }

                // Only one notification is posted per call, however many matching messages were
                // drained.
                if(found){
                    DebugLogger.SLogLine(this, DebugLogger.eDebugDetailLevel.ePacketDebug, "Posting hardware change event");
					AppStatus.SSetSystemNotification("hardwarechange", null);
                }
			}
			catch(Exception ex)
			{
				// The exception is logged and not rethrown, so a stream-class message already seen
				// in this call is not posted.
				DebugLogger.SLogError(this, DebugLogger.eDebugDetailLevel.eMinimalDebug, "HandleSystemNotificationEvent threw");
				DebugLogger.SLogError(this, DebugLogger.eDebugDetailLevel.eMinimalDebug, "  exception message = " + ex.Message);
			} 
		}

	}

}
