// Stand-in for the WinRT types that ProximityDeviceEvents uses (Windows.Networking.Proximity,
// Windows.Storage.Streams and the IBuffer ToArray extension). The device is a plain stand-in: it keeps
// what is published and subscribed, and its Arrive, Depart, TakePublications and Send members let a
// caller play the peer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Storage.Streams;

namespace Windows.Networking.Proximity
{
    public delegate void DeviceArrivedEventHandler(ProximityDevice sender);
    public delegate void DeviceDepartedEventHandler(ProximityDevice sender);
    public delegate void MessageReceivedHandler(ProximityDevice sender, ProximityMessage message);
    public delegate void MessageTransmittedHandler(ProximityDevice sender, long messageId);

    public class ProximityMessage
    {
        public IBuffer Data { get; internal set; }
    }

    public class ProximityDevice
    {
        static readonly ProximityDevice device = new ProximityDevice();
        long lastId;
        readonly Dictionary<long, Tuple<string, MessageReceivedHandler>> subscriptions = new Dictionary<long, Tuple<string, MessageReceivedHandler>>();
        readonly Dictionary<long, Tuple<IBuffer, MessageTransmittedHandler>> publications = new Dictionary<long, Tuple<IBuffer, MessageTransmittedHandler>>();

        public event DeviceArrivedEventHandler DeviceArrived;
        public event DeviceDepartedEventHandler DeviceDeparted;

        /// <summary>
        /// The same device is returned on every call and is never null, whereas WinRT's GetDefault
        /// returns null on a machine without a proximity device.
        /// </summary>
        public static ProximityDevice GetDefault() => device;

        public long SubscribeForMessage(string messageType, MessageReceivedHandler handler)
        {
            subscriptions[++lastId] = Tuple.Create(messageType, handler);
            return lastId;
        }

        public void StopSubscribingForMessage(long subscriptionId) => subscriptions.Remove(subscriptionId);

        /// <summary>
        /// messageType is ignored, so every publication is offered to the peer alike, whereas WinRT
        /// publishes the message under that type.
        /// </summary>
        public long PublishBinaryMessage(string messageType, IBuffer message, MessageTransmittedHandler handler)
        {
            publications[++lastId] = Tuple.Create(message, handler);
            return lastId;
        }

        public void StopPublishingMessage(long messageId) => publications.Remove(messageId);

        // The peer's side.
        public void Arrive() => DeviceArrived?.Invoke(this);

        public void Depart() => DeviceDeparted?.Invoke(this);

        /// <summary>The peer receives every pending publication; each one's transmitted handler is called.</summary>
        public List<byte[]> TakePublications()
        {
            var taken = new List<byte[]>();
            foreach (var publication in publications.ToList())
            {
                taken.Add(publication.Value.Item1.ToArray());
                publication.Value.Item2?.Invoke(this, publication.Key);
            }
            return taken;
        }

        /// <summary>The peer sends a message, which reaches the subscribers of its type.</summary>
        public void Send(string messageType, byte[] data)
        {
            foreach (var subscription in subscriptions.Values.Where(s => s.Item1 == messageType).ToList())
                subscription.Item2(this, new ProximityMessage { Data = new ArrayBuffer(data) });
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IBuffer { }

    class ArrayBuffer : IBuffer
    {
        internal readonly byte[] Bytes;
        internal ArrayBuffer(byte[] bytes) { Bytes = bytes; }
    }

    public class DataWriter
    {
        readonly List<byte> bytes = new List<byte>();
        public void WriteBytes(byte[] value) => bytes.AddRange(value);

        public IBuffer DetachBuffer()
        {
            var buffer = new ArrayBuffer(bytes.ToArray());
            bytes.Clear();
            return buffer;
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        /// <summary>
        /// An IBuffer not made by this stub throws InvalidCastException here, whereas the real
        /// extension copies any buffer's bytes.
        /// </summary>
        public static byte[] ToArray(this IBuffer source) => (byte[])((global::Windows.Storage.Streams.ArrayBuffer)source).Bytes.Clone();
    }
}
