// Stand-in for AForge.Video.DirectShow (camera capture through DirectShow, not served).
// There is no DirectShow here: the device list is always empty and a capture device refuses to start.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public FilterInfo(string name, string monikerString)
        {
            Name = name;
            MonikerString = monikerString;
        }

        public string Name { get; }
        public string MonikerString { get; }
    }

    /// <summary>
    /// The capture devices of a category. No DirectShow device can be listed on this machine, so it is empty.
    /// </summary>
    public class FilterInfoCollection : IEnumerable<FilterInfo>
    {
        private readonly List<FilterInfo> _devices = new List<FilterInfo>();

        public FilterInfoCollection(Guid category)
        {
            Category = category;
        }

        public Guid Category { get; }
        public int Count => _devices.Count;
        public FilterInfo this[int index] => _devices[index];

        public IEnumerator<FilterInfo> GetEnumerator() => _devices.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class VideoCapabilities
    {
        public VideoCapabilities(Size frameSize, int averageFrameRate)
        {
            FrameSize = frameSize;
            AverageFrameRate = averageFrameRate;
        }

        public Size FrameSize { get; }
        public int AverageFrameRate { get; }
    }

    public class VideoCaptureDevice
    {
        public const string NoDeviceMessage = "No camera device is available: DirectShow capture is not supported on this machine.";

        public VideoCaptureDevice(string deviceMoniker)
        {
            Source = deviceMoniker;
            VideoCapabilities = Array.Empty<VideoCapabilities>();
        }

#pragma warning disable CS0067
        public event NewFrameEventHandler NewFrame;
#pragma warning restore CS0067

        public string Source { get; }
        public VideoCapabilities[] VideoCapabilities { get; }
        public VideoCapabilities VideoResolution { get; set; }
        public bool IsRunning { get; private set; }

        public void Start()
        {
            throw new InvalidOperationException(NoDeviceMessage + " (" + Source + ")");
        }

        public void SignalToStop()
        {
            IsRunning = false;
        }

        public void WaitForStop()
        {
            IsRunning = false;
        }

        public void Stop()
        {
            IsRunning = false;
        }
    }
}
