using CEFBrowserProcess;
using Newtonsoft.Json;
using System;

namespace ODKv2API
{
    public class JSFunctionDescriptor
    {
        public JSFunctionDescriptor(Guid i_Guid)
        {
            this.ID = i_Guid;
        }

        public Guid ID { get; private set; }

        public virtual void Invoke(params object[] i_Args)
        {

        }
    }

    public class JSFunctionErrorResult
    {
        /// <summary>
        /// Serialized as {"status":"error","error":...}; the status value is fixed so callers can
        /// branch on it without a type tag.
        /// </summary>
        public JSFunctionErrorResult(string i_ErrorMessage, params object[] i_Args)
        {
            // Composite formatting: braces in the message must be doubled when args are passed,
            // and a placeholder index beyond the args count throws FormatException here.
            this.error = string.Format(i_ErrorMessage, i_Args);
        }

        public string status
        {
            get
            {
                return "error";
            }
        }

        public string error { get; private set; }
    }

    public class JSFunctionWarningResult
    {
        public JSFunctionWarningResult(string i_Message, params object[] i_Args)
        {
            // Same formatting rules as the error result: unmatched braces or missing args throw at
            // construction.
            this.message = string.Format(i_Message, i_Args);
        }

        public string status
        {
            get
            {
                return "warning";
            }
        }

        public string message { get; private set; }
    }

    /// <summary>
    /// Carries only the fixed status "success"; no payload is returned.
    /// </summary>
    public class JSFunctionSuccessResult
    {
        public string status
        {
            get
            {
                return "success";
            }
        }
    }
    
    public class WatermarkSettings
    {
        public bool showWatermark { get; set; }
    }

    public class StreamSettings
    {
        public IxneVia.BL.Interfaces.ODKv2.eStreamingProvider provider { get; set; }
        public StreamParams settings { get; set; }
    }

    public class MemoryScreenshotParams
    {
        public RescaleParams rescale { get; set; }
        public CropParams crop { get; set; }
    }

    public class CropParams
    {
        public double x { get; set; }
        public double y { get; set; }
        public double width { get; set; }
        public double height { get; set; }
    }

    public class RescaleParams
    {
        public double width { get; set; }
        public double height { get; set; }
    }

    public class StreamInfo
    {
        public Uri url { get; set; }
        public string title { get; set; }
    }

    public class StreamAuthParams
    {
        public string client_id { get; set; }
        public string token { get; set; }
    }

    public class StreamDesktopCaptureOptions
    {
        public bool enable { get; set; }

        /// <summary>
        /// Supported only in win8+. 0 indicates the value is not set by the caller and the default (optimal) one should be used.
        /// </summary>
        public uint monitor_id { get; set; }

        /// <summary>
        /// Forces desktop capture instead of injected capture. 
        /// Warning - this may cause performance hit.
        /// </summary>
        public bool force_capture { get; set; }
    }

    /// <summary>
    /// Same permission as the peripherals property on StreamParams, so the check applies whether
    /// the type or the member is inspected.
    /// </summary>
    [IxneVia.BL.Interfaces.ODKv2.RequiredPermissions(IxneVia.BL.Interfaces.ODKv2.Permissions.StreamPeripherals)]
    public class StreamPeripheralsCaptureOptions
    {
        public eStreamMouseCursor capture_mouse_cursor { get; set; }
    }

    /// <summary>
    /// auto_detect is obsolete, so fps, width and height set here are the values in force.
    /// </summary>
    public class StreamVideoOptions
    {
        /// <summary>
        /// If auto_detect is true video.fps; video.width; video.height; can be ignored.
        /// </summary>
        [Obsolete]
        public bool auto_detect { get; set; }

        /// <summary>
        /// Specify whether to have the bitrate automatically calculated by Ixnevia. If true, the bitrate used will be
        /// dependent upon the scene. Note that if the action scene is high on motion, the bitrate will be higher. A higher
        /// than expected bitrate may be used for a short time while new video frames are being sent. The "max_kbps" property
        /// will still be applied every second.
        /// 
        /// If false, a constant bitrate will be used.
        /// </summary>
        public bool auto_calc_kbps { get; set; }

        /// <summary>
        /// Frames per Second of the video.
        /// </summary>
        public int fps { get; set; }

        /// <summary>
        /// Width of the video.
        /// </summary>
        public int width { get; set; }

        /// <summary>
        /// Height of the video.
        /// </summary>
        public int height { get; set; }

        /// <summary>
        /// Sets the maximum folume of data the video can consume per seconds.
        /// Lowering this means a lower bitrate rather then a seemless one.
        /// </summary>
        public int max_kbps { get; set; }

        /// <summary>
        /// Specify and configure the encoder to be used to encode the video.
        /// If not specified, Ixnevia will automatically pick a suitable encoder and configure it.
        /// </summary>
        public StreamingVideoEncoderSettings encoder { get; set; }

        /// <summary>
        /// If all of the option's properties are set to null, desktop capture is disabled
        /// </summary>
        [IxneVia.BL.Interfaces.ODKv2.RequiredPermissions(IxneVia.BL.Interfaces.ODKv2.Permissions.StreamPeripherals)]
        public StreamDesktopCaptureOptions capture_desktop { get; set; }
    }

    public class StreamingVideoEncoderSettings
    {
        /// <summary>
        /// Optional encoder name.
        /// Specifies which encoder has to be used.
        /// If not specified or customer specified encoder is not available, any available encoder is used.
        /// </summary>
        [System.ComponentModel.DefaultValue(IxneVia.BL.Interfaces.ODKv2.eStreamEncoder.x264)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public IxneVia.BL.Interfaces.ODKv2.eStreamEncoder name { get; set; }

        /// <summary>
        /// Encoder specific configuration.
        /// </summary>
        [IxneVia.BL.Interfaces.ODKv2.RelatedType(typeof(StreamingVideoEncoderNVIDIA_NVENCSettings))]
        [IxneVia.BL.Interfaces.ODKv2.RelatedType(typeof(StreamingVideoEncoderAMD_AMFSettings))]
        [IxneVia.BL.Interfaces.ODKv2.RelatedType(typeof(StreamingVideoEncoderIntelSettings))]
        [IxneVia.BL.Interfaces.ODKv2.RelatedType(typeof(StreamingVideoEncoderx264Settings))]
        public Object config { get; set; }

        /// <summary>
        /// Replaces the loosely typed config with the settings class matching name. Call after
        /// deserialization, when config still holds a JObject; if config is any other type, or
        /// absent, it is left as it is.
        /// </summary>
        public void ParseConfig()
        {
            // Without a "config" key in the JSON, or with one that is no object, o is null.
            Newtonsoft.Json.Linq.JObject o = config as Newtonsoft.Json.Linq.JObject;
            if (o == null)
            {
                return;
            }
            var reader = new Newtonsoft.Json.Linq.JTokenReader(o);
            var serializer = new JsonSerializer();
            // The switch and the RelatedType attributes on config must list the same encoders; a
            // name handled by neither leaves config as the raw JObject.
            switch (this.name)
            {
                case IxneVia.BL.Interfaces.ODKv2.eStreamEncoder.intel:
                    this.config = serializer.Deserialize<StreamingVideoEncoderIntelSettings>(reader);
                    break;
                case IxneVia.BL.Interfaces.ODKv2.eStreamEncoder.x264:
                    this.config = serializer.Deserialize<StreamingVideoEncoderx264Settings>(reader);
                    break;
                case IxneVia.BL.Interfaces.ODKv2.eStreamEncoder.nv_nvenc:
                    this.config = serializer.Deserialize<StreamingVideoEncoderNVIDIA_NVENCSettings>(reader);
                    break;
                case IxneVia.BL.Interfaces.ODKv2.eStreamEncoder.amd_vce:
                    this.config = serializer.Deserialize<StreamingVideoEncoderAMD_AMFSettings>(reader);
                    break;
                // Unlisted encoder names fall through and keep config untouched.
                default:
                    break;
            }
        }
    }

    public class StreamingVideoEncoderNVIDIA_NVENCSettings
    {
        public IxneVia.BL.Interfaces.ODKv2.eStreamEncoderPreset_NVIDIA preset { get; set; }
        public IxneVia.BL.Interfaces.ODKv2.eStreamEncoderRateControl_NVIDIA rate_control { get; set; }
        public int keyframe_interval { get; set; }
    }

    /// <summary>
    /// No properties: intel config is parsed only to replace the JObject, and any keys it holds are
    /// ignored.
    /// </summary>
    public class StreamingVideoEncoderIntelSettings
    {
    }

    public class StreamingVideoEncoderx264Settings
    {
        public int keyframe_interval { get; set; }
        public IxneVia.BL.Interfaces.ODKv2.eStreamEncoderRateControl_x264 rate_control { get; set; }
        public IxneVia.BL.Interfaces.ODKv2.eStreamEncoderPreset_x264 preset { get; set; }
    }

    public class StreamingVideoEncoderAMD_AMFSettings
    {
        public IxneVia.BL.Interfaces.ODKv2.eStreamEncoderPreset_AMD_AMF preset { get; set; }
        public IxneVia.BL.Interfaces.ODKv2.eStreamEncoderRateControl_AMD_AMF rate_control { get; set; }
        public int keyframe_interval { get; set; }
    }

    /// <summary>
    /// The obsolete volume fields stay so that older callers still deserialize; mic and game are
    /// the structures to use.
    /// </summary>
    public class StreamAudioOptions
    {
        /// <summary>
        /// Nullable so that an absent value can be told apart from an explicit 0.
        /// </summary>
        [Obsolete("Deprecated in 0.83. Use 'mic' structure instead.", false)]
        public Nullable<int> mic_volume { get; set; }

        [Obsolete("Deprecated in 0.83. Use 'game' structure instead.", false)]
        public Nullable<int> game_volume { get; set; }

        public StreamDeviceVolume mic { get; set; }
        public StreamDeviceVolume game { get; set; }
    }

    public class StreamDeviceVolume
    {
        /// <summary>
        /// DefaultValue on its own does not set the property; a plain bool starts false and an int
        /// starts 0 unless the serializer is told to populate defaults.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        public bool enable { get; set; }

        [System.ComponentModel.DefaultValue(100)]
        public int volume { get; set; }
        public string device_id { get; set; }
    }

    public class StreamIngestServer
    {
        public string name { get; set; }
        public string template_url { get; set; }
    }

    public class StreamParams
    {
        public StreamInfo stream_info { get; set; }
        public StreamAuthParams auth { get; set; }
        public StreamVideoOptions video { get; set; }
        public StreamAudioOptions audio { get; set; }

        [IxneVia.BL.Interfaces.ODKv2.RequiredPermissions(IxneVia.BL.Interfaces.ODKv2.Permissions.StreamPeripherals)]
        public StreamPeripheralsCaptureOptions peripherals { get; set; }
        public StreamIngestServer ingest_server { get; set; }
    }
}
