/*
 * Reads or changes one DirectShow camera setting on a video capture device chosen by name, driven
 * entirely by four positional command-line arguments. Main lists the capture devices, picks one,
 * and adds it to a new filter graph as a source filter. It then uses that filter both as an
 * IAMCameraControl, for Focus and Exposure, and as an IAMVideoProcAmp, for image properties such
 * as Brightness or Gain. Read modes print one JSON-shaped line to standard output, while Set
 * prints nothing.
 */
using System;
using System.Linq;
using DirectShowLib;


namespace FocusUF
{
    class Program
    {
        static void Main(string[] args)
        {
            // Enumerates every device registered in the video input category; the chosen device is
            // taken from this array.
            DsDevice[] dSDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);

            // All four arguments are read before the mode is checked, so even Get, GetRange and
            // GetAll need a fourth argument that int.Parse accepts, for example "Cam Get Focus 0".
            string deviceName = args[0];
            string type = args[2]; // Focus , Exposure , WhiteBalance , Brightness , Contrast , Hue , Saturation , Sharpness , Gamma 
            string mode = args[1];// Set Get
            int value = int.Parse(args[3]);

            // Starts from the first device so that a name matching nothing still selects a camera.
            // The loop below compares case-insensitively by substring and keeps the last match, so
            // "cam" with devices "USB Camera" and "Cam Link" picks "Cam Link".
            DsDevice dsDevice = dSDevices[0];
            foreach (var x in dSDevices)
            {
                if (x.Name.ToUpper().Contains(deviceName.ToUpper()))
                {
                    dsDevice = x;
                }
            }

            if (dsDevice != null)
            {
                // Pattern-matches the new graph to IFilterGraph2 because AddSourceFilterForMoniker
                // is only declared on that interface.
                if (new FilterGraph() is IFilterGraph2 graph)
                {
                    IBaseFilter baseFilter;
                    // Binds the device moniker to a capture filter inside the graph, and
                    // baseFilter receives that filter for the interface casts below.
                    graph.AddSourceFilterForMoniker(dsDevice.Mon, null, dsDevice.Name, out baseFilter);

                    // Both casts use "as", so either variable is null when the filter lacks that
                    // interface; which one is used depends on the type argument.
                    IAMCameraControl control = baseFilter as IAMCameraControl;
                    IAMVideoProcAmp controlvideo = baseFilter as IAMVideoProcAmp;

                    // Set
                    if (mode.Equals("Set"))
                    {
                        // Focus, Exposure and WhiteBalance treat a negative value as a request for
                        // automatic mode with value 0. A value of zero or more sets manual mode
                        // with that value.
                        if (type.Equals("Focus"))
                        {
                            if (value >= 0)
                            {
                                control.Set(CameraControlProperty.Focus, value, CameraControlFlags.Manual);
                            }
                            else
                            {
                                control.Set(CameraControlProperty.Focus, 0, CameraControlFlags.Auto);
                            }
                        }
                        else if (type.Equals("Exposure"))
                        {
                            if (value >= 0)
                            {
                                // The sign is flipped, so an argument of 5 sets manual exposure to
                                // -5. Get later reports the value the driver returns without
                                // flipping it back.
                                control.Set(CameraControlProperty.Exposure, -value, CameraControlFlags.Manual);
                            }
                            else
                            {
                                control.Set(CameraControlProperty.Exposure, 0, CameraControlFlags.Auto);
                            }
                        }
                        else if (type.Equals("WhiteBalance"))
                        {
                            if (value >= 0)
                            {
                                controlvideo.Set(VideoProcAmpProperty.WhiteBalance, value, VideoProcAmpFlags.Manual);
                            }
                            else
                            {
                                controlvideo.Set(VideoProcAmpProperty.WhiteBalance, 0, VideoProcAmpFlags.Auto);
                            }
                        }
                        else if (type.Equals("Brightness"))
                        {
                            // The remaining properties are always set in manual mode, and a
                            // negative value is passed through unchanged. A type name matching no
                            // branch does nothing.
                            controlvideo.Set(VideoProcAmpProperty.Brightness, value, VideoProcAmpFlags.Manual);
                        }
                        else if (type.Equals("Contrast"))
                        {
                            controlvideo.Set(VideoProcAmpProperty.Contrast, value, VideoProcAmpFlags.Manual);
                        }
                        else if (type.Equals("Hue"))
                        {
                            controlvideo.Set(VideoProcAmpProperty.Hue, value, VideoProcAmpFlags.Manual);
                        }
                        else if (type.Equals("Saturation"))
                        {
                            controlvideo.Set(VideoProcAmpProperty.Saturation, value, VideoProcAmpFlags.Manual);
                        }
                        else if (type.Equals("Sharpness"))
                        {
                            controlvideo.Set(VideoProcAmpProperty.Sharpness, value, VideoProcAmpFlags.Manual);
                        }
                        else if (type.Equals("Gamma"))
                        {
                            controlvideo.Set(VideoProcAmpProperty.Gamma, value, VideoProcAmpFlags.Manual);
                        }
                        else if (type.Equals("BacklightCompensation"))
                        {
                            controlvideo.Set(VideoProcAmpProperty.BacklightCompensation, value, VideoProcAmpFlags.Manual);
                        }
                        else if (type.Equals("Gain"))
                        {
                            controlvideo.Set(VideoProcAmpProperty.Gain, value, VideoProcAmpFlags.Manual);
                        }
                    }
                    // Get
                    else if (mode.Equals("Get"))
                    {
                        if (type.Equals("Focus"))
                        {
                            int val;
                            CameraControlFlags flags;
                            control.Get(CameraControlProperty.Focus, out val, out flags);
                            // Doubled braces in the format string produce literal braces. Every
                            // field, including numbers, is quoted, and the flags enum is printed
                            // by name, for example { "type":"Focus", "value":"120","flag":"Manual"
                            // }.
                            Console.WriteLine("{{ \"type\":\"{0}\", \"value\":\"{1}\",\"flag\":\"{2}\" }}", type, val, flags);
                        }
                        else if (type.Equals("Exposure"))
                        {
                            int val;
                            CameraControlFlags flags;
                            control.Get(CameraControlProperty.Exposure, out val, out flags);
                            Console.WriteLine("{{ \"type\":\"{0}\", \"value\":\"{1}\",\"flag\":\"{2}\" }}", type, val, flags);
                        }
                        else 
                        {
                            int val;
                            VideoProcAmpFlags flags;
                            // Any type other than Focus or Exposure is turned into a
                            // VideoProcAmpProperty by Enum.Parse. The text must match a member
                            // name with the same casing, otherwise Parse throws before Get is
                            // called.
                            controlvideo.Get((VideoProcAmpProperty)Enum.Parse(typeof(VideoProcAmpProperty), type), out val, out flags);
                            Console.WriteLine("{{ \"type\":\"{0}\", \"value\":\"{1}\",\"flag\":\"{2}\" }}", type, val, flags);
                        }

                    }
                    // GetRange
                    else if (mode.Equals("GetRange"))
                    {
                        if (type.Equals("Focus"))
                        {
                            int min, max, step, def;
                            CameraControlFlags flags;
                            // Reports min, max, step and default in the device's own units, so
                            // Exposure here is not negated as it is in Set.
                            control.GetRange(CameraControlProperty.Focus, out min, out max, out step, out def, out flags);
                            Console.WriteLine("{{ \"type\":\"{0}\", \"min\":\"{1}\",\"max\":\"{2}\",\"step\":\"{3}\",\"def\":\"{4}\",\"flags\":\"{5}\" }}", type, min, max, step, def, flags);

                        }
                        else if (type.Equals("Exposure"))
                        {
                            int min, max, step, def;
                            CameraControlFlags flags;
                            control.GetRange(CameraControlProperty.Exposure, out min, out max, out step, out def, out flags);
                            Console.WriteLine("{{ \"type\":\"{0}\", \"min\":\"{1}\",\"max\":\"{2}\",\"step\":\"{3}\",\"def\":\"{4}\",\"flags\":\"{5}\" }}", type, min, max, step, def, flags);
                        }
                        else
                        {
                            int min, max, step, def;
                            VideoProcAmpFlags flags;
                            // Uses the same case-sensitive name lookup as the Get branch, so every
                            // property name Set accepts also works here.
                            controlvideo.GetRange((VideoProcAmpProperty)Enum.Parse(typeof(VideoProcAmpProperty), type), out min, out max, out step, out def, out flags);
                            Console.WriteLine("{{ \"type\":\"{0}\", \"min\":\"{1}\",\"max\":\"{2}\",\"step\":\"{3}\",\"def\":\"{4}\",\"flags\":\"{5}\" }}", type, min, max, step, def, flags);
                        }
                    }
                    // GetAll
                    else if (mode.Equals("GetAll"))
                    {
                        if (type.Equals("Focus"))
                        {
                            int val;
                            CameraControlFlags flags;
                            // GetAll makes two separate driver calls and merges them into one
                            // output line. This Get supplies the current value and its mode in
                            // flags.
                            control.Get(CameraControlProperty.Focus, out val, out flags);

                            int min, max, step, def;
                            CameraControlFlags flags2;
                            // flags2 comes from GetRange and describes the capability flags the
                            // device reports, which can differ from the current mode in flags.
                            control.GetRange(CameraControlProperty.Focus, out min, out max, out step, out def, out flags2);

                            // The output holds eight fields in a fixed order: type, value, flag,
                            // min, max, step, def, then flags. The key "flag" is the current mode
                            // and "flags" is the range capability.
                            Console.WriteLine("{{ \"type\":\"{0}\", \"value\":\"{1}\",\"flag\":\"{2}\", \"min\":\"{3}\",\"max\":\"{4}\",\"step\":\"{5}\",\"def\":\"{6}\",\"flags\":\"{7}\" }}", type, val, flags, min, max, step, def, flags2);

                        }
                        else if (type.Equals("Exposure"))
                        {
                            int val;
                            CameraControlFlags flags;
                            control.Get(CameraControlProperty.Exposure, out val, out flags);

                            int min, max, step, def;
                            CameraControlFlags flags2;
                            control.GetRange(CameraControlProperty.Exposure, out min, out max, out step, out def, out flags2);

                            Console.WriteLine("{{ \"type\":\"{0}\", \"value\":\"{1}\",\"flag\":\"{2}\", \"min\":\"{3}\",\"max\":\"{4}\",\"step\":\"{5}\",\"def\":\"{6}\",\"flags\":\"{7}\" }}", type, val, flags, min, max, step, def, flags2);
                        }
                        else
                        {
                            int val;
                            VideoProcAmpFlags flags;
                            // The property name is parsed once here and again for GetRange, so
                            // both calls target the same VideoProcAmpProperty.
                            controlvideo.Get((VideoProcAmpProperty)Enum.Parse(typeof(VideoProcAmpProperty), type), out val, out flags);

                            int min, max, step, def;
                            VideoProcAmpFlags flags2;
                            controlvideo.GetRange((VideoProcAmpProperty)Enum.Parse(typeof(VideoProcAmpProperty), type), out min, out max, out step, out def, out flags2);
                            // The output has the same JSON shape as the camera-control branches,
                            // so callers can read every property without knowing which interface
                            // served it.
                            Console.WriteLine("{{ \"type\":\"{0}\", \"value\":\"{1}\",\"flag\":\"{2}\", \"min\":\"{3}\",\"max\":\"{4}\",\"step\":\"{5}\",\"def\":\"{6}\",\"flags\":\"{7}\" }}", type, val, flags, min, max, step, def, flags2);
                        }
                    }
                }
            }
        }
    }
}
