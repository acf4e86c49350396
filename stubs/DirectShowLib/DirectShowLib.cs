// Stand-in for the DirectShowLib library, DirectShow's device enumerator and the webcams behind
// them, none of which this machine has. Only the members that src/Program.cs calls are here.
// The cameras are kept in the plain text file that the environment variable DIRECTSHOW_DEVICES
// names: a line "[device name]" starts a camera, and each line after it is one control,
// "Name value flag min max step default supportedFlags", e.g. "Focus 30 Manual 0 250 5 0 Auto,Manual".
// Set writes the control's line back, so the camera keeps its settings from one run to the next.
using System;
using System.IO;
using System.Linq;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public enum CameraControlProperty { Pan = 0, Tilt, Roll, Zoom, Exposure, Iris, Focus }

    public enum VideoProcAmpProperty { Brightness = 0, Contrast, Hue, Saturation, Sharpness, Gamma, ColorEnable, WhiteBalance, BacklightCompensation, Gain }

    [Flags]
    public enum CameraControlFlags { None = 0, Auto = 1, Manual = 2 }

    [Flags]
    public enum VideoProcAmpFlags { None = 0, Auto = 1, Manual = 2 }

    public interface IBaseFilter { }

    public interface IFilterGraph2
    {
        int AddSourceFilterForMoniker(Camera pMoniker, object pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter);
    }

    public interface IAMCameraControl
    {
        int Set(CameraControlProperty property, int value, CameraControlFlags flags);
        int Get(CameraControlProperty property, out int value, out CameraControlFlags flags);
        int GetRange(CameraControlProperty property, out int min, out int max, out int step, out int def, out CameraControlFlags flags);
    }

    public interface IAMVideoProcAmp
    {
        int Set(VideoProcAmpProperty property, int value, VideoProcAmpFlags flags);
        int Get(VideoProcAmpProperty property, out int value, out VideoProcAmpFlags flags);
        int GetRange(VideoProcAmpProperty property, out int min, out int max, out int step, out int def, out VideoProcAmpFlags flags);
    }

    public class DsDevice
    {
        public string Name { get; private set; }
        public Camera Mon { get; private set; }

        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            string path = Environment.GetEnvironmentVariable("DIRECTSHOW_DEVICES");
            if (category != FilterCategory.VideoInputDevice || path == null || !File.Exists(path))
            {
                return new DsDevice[0];
            }
            return File.ReadAllLines(path)
                .Select((line, at) => new { line = line.Trim(), at })
                .Where(x => x.line.StartsWith("["))
                .Select(x => new DsDevice { Name = x.line.Trim('[', ']'), Mon = new Camera(path, x.at) })
                .ToArray();
        }
    }

    public class FilterGraph : IFilterGraph2
    {
        public int AddSourceFilterForMoniker(Camera pMoniker, object pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter)
        {
            ppFilter = pMoniker;
            return 0;
        }
    }

    /// <summary>One camera of the devices file: its moniker and its source filter.</summary>
    public class Camera : IBaseFilter, IAMCameraControl, IAMVideoProcAmp
    {
        const int S_OK = 0;
        const int E_INVALIDARG = unchecked((int)0x80070057);
        const int E_PROP_ID_UNSUPPORTED = unchecked((int)0x80070490);

        readonly string path;
        readonly int header; // index of the camera's "[name]" line in the file

        public Camera(string path, int header)
        {
            this.path = path;
            this.header = header;
        }

        // Reads the control's value, flag, min, max, step, default and supported flags, all zero
        // when the camera doesn't list it; returns the index of its line, or -1.
        int Read(string name, out string[] lines, out int[] fields)
        {
            lines = File.ReadAllLines(path);
            fields = new int[7];
            for (int i = header + 1; i < lines.Length && !lines[i].TrimStart().StartsWith("["); i++)
            {
                string[] words = lines[i].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 8 && words[0] == name)
                {
                    for (int k = 0; k < 7; k++)
                    {
                        fields[k] = k == 1 || k == 6 ? (int)Enum.Parse(typeof(CameraControlFlags), words[k + 1]) : int.Parse(words[k + 1]);
                    }
                    return i;
                }
            }
            return -1;
        }

        int Get(string name, out int value, out int flags)
        {
            int hr = Read(name, out _, out int[] f) < 0 ? E_PROP_ID_UNSUPPORTED : S_OK;
            value = f[0];
            flags = f[1];
            return hr;
        }

        int GetRange(string name, out int min, out int max, out int step, out int def, out int flags)
        {
            int hr = Read(name, out _, out int[] f) < 0 ? E_PROP_ID_UNSUPPORTED : S_OK;
            min = f[2];
            max = f[3];
            step = f[4];
            def = f[5];
            flags = f[6];
            return hr;
        }

        int Set(string name, int value, int flags)
        {
            int i = Read(name, out string[] lines, out int[] f);
            if (i < 0)
            {
                return E_PROP_ID_UNSUPPORTED;
            }
            bool manual = (flags & (int)CameraControlFlags.Manual) != 0;
            if (manual && (value < f[2] || value > f[3]))
            {
                return E_INVALIDARG;
            }
            lines[i] = string.Join(" ", name, manual ? value : f[0], Flag(flags), f[2], f[3], f[4], f[5], Flag(f[6]));
            File.WriteAllLines(path, lines);
            return S_OK;
        }

        static string Flag(int flags) => ((CameraControlFlags)flags).ToString().Replace(" ", "");

        public int Set(CameraControlProperty property, int value, CameraControlFlags flags) => Set(property.ToString(), value, (int)flags);

        public int Set(VideoProcAmpProperty property, int value, VideoProcAmpFlags flags) => Set(property.ToString(), value, (int)flags);

        public int Get(CameraControlProperty property, out int value, out CameraControlFlags flags)
        {
            int hr = Get(property.ToString(), out value, out int f);
            flags = (CameraControlFlags)f;
            return hr;
        }

        public int Get(VideoProcAmpProperty property, out int value, out VideoProcAmpFlags flags)
        {
            int hr = Get(property.ToString(), out value, out int f);
            flags = (VideoProcAmpFlags)f;
            return hr;
        }

        public int GetRange(CameraControlProperty property, out int min, out int max, out int step, out int def, out CameraControlFlags flags)
        {
            int hr = GetRange(property.ToString(), out min, out max, out step, out def, out int f);
            flags = (CameraControlFlags)f;
            return hr;
        }

        public int GetRange(VideoProcAmpProperty property, out int min, out int max, out int step, out int def, out VideoProcAmpFlags flags)
        {
            int hr = GetRange(property.ToString(), out min, out max, out step, out def, out int f);
            flags = (VideoProcAmpFlags)f;
            return hr;
        }
    }
}
