/*
 * Bridges the default Windows NFC proximity device to a native window by posting it a custom
 * message whose wParam says what happened: 0 for the device status, 1 for a peer arriving, 2 for
 * it departing, 4 for a message transmitted and 5 for a received record matching the subscribed
 * type. Publishing wraps caller strings as MIME-typed NDEF records, serializes them into a WinRT
 * buffer and publishes them as "NDEF". The publication is withdrawn once it is transmitted or the
 * peer departs. Received NDEF messages are parsed, and each record type is compared with
 * SubscribeType.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;

using Windows.Networking.Proximity;
using Windows.Storage.Streams;
using Windows.Networking;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using NdefLibrary.Ndef;

namespace ProximityDll_CS_AMS
{
    public class ProximityDeviceEvents
    {
        const int WM_USER = 0x0400;
        /// <summary>
        /// Works out to 0x0400 + 2527 = 3551, the message id that the client window must handle.
        /// </summary>
        const int WM_NFC = WM_USER + 2527;
        ProximityDevice _ProximityDevice = null;
        IntPtr _ClientWnd = IntPtr.Zero;
        bool IsDeviceArrived = false;

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool PostMessage(IntPtr hWnd, UInt32 Msg, Int32 wParam, Int32 lParam);

        /// <summary>
        /// Static, so one lock covers publishedMessageId across every instance in the process.
        /// </summary>
        public static Mutex _mutex = new Mutex();  
        /// <summary>
        /// -1 means nothing is published or subscribed; the other methods test for it before
        /// calling the device.
        /// </summary>
        public Int64 publishedMessageId = -1;
        public Int64 subscriptionId = -1;

        string SubscribeType = "BRIVERIA/DMR";

        /// <summary>
        /// Registers no handlers or subscription and sets no window, so this instance never
        /// receives events and NotifyWindow posts nothing.
        /// </summary>
        public ProximityDeviceEvents()
        {
            _ProximityDevice = ProximityDevice.GetDefault();
        }

        public ProximityDeviceEvents(IntPtr hWnd)
        {
            publishedMessageId = -1;
            subscriptionId = -1;
            SubscribeType = "BRIVERIA/DMR";

            _ClientWnd = hWnd;

            _ProximityDevice = ProximityDevice.GetDefault();
            if (_ProximityDevice != null)
            {
                // Every NDEF message is received here, whatever SubscribeType says;
                // NDEFmessageReceived applies the type filter.
                subscriptionId = _ProximityDevice.SubscribeForMessage("NDEF", NDEFmessageReceived);
                _ProximityDevice.DeviceArrived += DeviceArrived;
                _ProximityDevice.DeviceDeparted += DeviceDeparted;
            }
        }

        public bool IsAlive()
        {
            bool isAlive = _ProximityDevice != null;
            // Posts wParam 0 with lParam 1 when a device exists and 0 when none was found.
            NotifyWindow(0, Convert.ToInt32(isAlive));
            return isAlive;
        }

        public void Exit()
        {
            if (_ProximityDevice != null)
            {
                _ProximityDevice.DeviceArrived -= DeviceArrived;
                _ProximityDevice.DeviceDeparted -= DeviceDeparted;
                // Handlers are detached before the publication and subscription are withdrawn, so
                // departure events no longer reach this instance during teardown.
                StopPublish();
                if (subscriptionId != -1)
                {
                    _ProximityDevice.StopSubscribingForMessage(subscriptionId);
                    subscriptionId = -1;
                }

                NotifyWindow(0, Convert.ToInt32(false));
            }
            // Once this is null, the publish methods skip publishing and IsAlive reports 0.
            _ProximityDevice = null;
        }

        void DeviceArrived(ProximityDevice proximityDevice)
        {
            IsDeviceArrived = true;
            NotifyWindow(1, 0);
        }

        void DeviceDeparted(ProximityDevice proximityDevice)
        {
            IsDeviceArrived = false;
            NotifyWindow(2, 0);
            // Withdraws whatever was published, so a peer tapped later does not receive the
            // previous payload.
            StopPublish();
        }

        public void ReponseDmr(string dmr)
        { 
            NdefRecord dmrRecord = new NdefRecord
            {
                TypeNameFormat = NdefRecord.TypeNameFormatType.MimeMediaType,
                Type = Encoding.UTF8.GetBytes("briveria/dmr"),
                Payload = Encoding.UTF8.GetBytes(dmr),
            };
            NdefMessage newMessage = new NdefMessage { dmrRecord }; 

            // DetachBuffer hands the written bytes over as the IBuffer that PublishBinaryMessage
            // takes.
            DataWriter messageDataWriter = new DataWriter();
            messageDataWriter.WriteBytes(newMessage.ToByteArray());
            var nfcMessage = messageDataWriter.DetachBuffer();

            // Withdraws any earlier publication before taking the lock, so the new id replaces the
            // old one in publishedMessageId.
            StopPublish();
            _mutex.WaitOne();
            try
            {
                if (_ProximityDevice != null)
                    publishedMessageId = _ProximityDevice.PublishBinaryMessage("NDEF", nfcMessage, MessageTransmittedHandler);
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }
        public void StartPublish(string uri, string didl, string position)
        {
            NdefRecord uriRecord = new NdefRecord
            {
                TypeNameFormat = NdefRecord.TypeNameFormatType.MimeMediaType,
                Type = Encoding.UTF8.GetBytes("briveria/uri"),
                Payload = Encoding.UTF8.GetBytes(uri),
            };

            NdefRecord didlRecord = new NdefRecord
            {
                TypeNameFormat = NdefRecord.TypeNameFormatType.MimeMediaType,
                Type = Encoding.UTF8.GetBytes("briveria/didl"),
                Payload = Encoding.UTF8.GetBytes(didl),
            };

            NdefRecord positionRecord = new NdefRecord
            {
                TypeNameFormat = NdefRecord.TypeNameFormatType.MimeMediaType,
                Type = Encoding.UTF8.GetBytes("briveria/position"),
                Payload = Encoding.UTF8.GetBytes(position),
            }; 

            // Record order in the message is uri, didl, position; a receiver reading records by
            // index depends on it.
            NdefMessage newMessage = new NdefMessage { uriRecord, didlRecord, positionRecord }; 

            DataWriter messageDataWriter = new DataWriter();
            messageDataWriter.WriteBytes(newMessage.ToByteArray());
            var nfcMessage = messageDataWriter.DetachBuffer();

            StopPublish();
            _mutex.WaitOne();
            try
            {
                if (_ProximityDevice != null)
                    publishedMessageId = _ProximityDevice.PublishBinaryMessage("NDEF", nfcMessage, MessageTransmittedHandler);
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        public void StopPublish()
        {
            _mutex.WaitOne();
            // Both an explicit call and the transmit and departure handlers come here; resetting
            // to -1 under the lock makes a second call do nothing.
            if (publishedMessageId != -1)
            {
                _ProximityDevice.StopPublishingMessage(publishedMessageId);
                publishedMessageId = -1;
            }
            _mutex.ReleaseMutex();
        }

        public void StartSubscribe(string type)
        {
            if (_ProximityDevice != null)
            {
                // Only the filter changes; the device subscription made in the constructor stays
                // active.
                SubscribeType = type;
            }
        }

        public void StopSubscribe()
        {
            if (subscriptionId != -1 && _ProximityDevice != null)
            {
                // The filter is replaced only while a subscription exists, and the underlying
                // subscription is not cancelled.
                SubscribeType = "";
            }
        }

        void NDEFmessageReceived(ProximityDevice device, ProximityMessage message)
        {
            if (message != null)
            {
                NdefMessage receivedMessage = NdefMessage.FromByteArray(message.Data.ToArray());
                foreach (NdefRecord record in receivedMessage)
                {
                    // A record with no type ends the loop, so later records in the same message
                    // are not checked.
                    if (record.Type == null)
                        break;
                    
                    string type = Encoding.UTF8.GetString(record.Type);
                    // The comparison ignores case, so the default "BRIVERIA/DMR" matches records
                    // typed "briveria/dmr" like those that ReponseDmr sends.
                    if (string.Equals(type, SubscribeType, StringComparison.CurrentCultureIgnoreCase)) 
                    {
                        NotifyWindow(5, 1);
                    }
                }
            }
        }
     

        /// <summary>
        /// After the first reported transmission the publication is withdrawn, so the peer receives
        /// the payload in one exchange.
        /// </summary>
        void MessageTransmittedHandler(ProximityDevice sender, Int64 messageId)
        {
            NotifyWindow(4, 1);
            StopPublish();
        }
        
        void NotifyWindow(Int32 wParam, Int32 lParam)
        {
            // Instances without a window handle, such as one made by the default constructor, send
            // no notifications.
            if (_ClientWnd != IntPtr.Zero)
            {
                PostMessage(_ClientWnd, WM_NFC, wParam, lParam);
            }
        }
    }   
}
