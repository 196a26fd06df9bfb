/*
 * Drives a touch controller over USB HID. It works out the controller type from the firmware ID,
 * sends mode commands, decodes touch and palm cluster, region and water reports, and hands flash
 * and parameter work to helper objects. readDeviceID or dll_SetControllerType must run first. The
 * controller type, protocol version and SVN revision they derive from firmwareId select the
 * command codes, report layouts and waits used by every other routine. Commands, feature requests
 * and touch reports go through m_HidTouch, and the debug interface routines watch the streaming
 * side on m_HidCustom. m_HidParams is created only on request, for random access parameters.
 * Decoded touches go into the caller's TouchesContainer and are mirrored into m_TouchesContainer,
 * while the dll_ members serve m_Touches and m_prevTouches by index to library callers. Long waits
 * pump the Windows Forms message queue so a calling UI keeps running.
 */
using System;
using System.Runtime.InteropServices;

namespace ct_device
{
    /// <summary>
    /// Provides an API to use a SelsaTia Device.
    /// </summary>
    public partial class SelsatiaDevice : IDisposable
    {
        // Private members.
        private ushort m_currentImgSrc;
        private string m_FW_MoreInfo;
        /// <summary>
        /// Upper bound on the touch IDs that ControllerGetTouches accepts, and the number of slots
        /// it clears. m_TouchesContainer is built from the value the constructor sets (10), so
        /// changing it later does not resize that container.
        /// </summary>
        private byte m_nTouchesMax;
        /// <summary>
        /// The constructor allocates a 256-byte buffer here. hwSignature hands out this array
        /// itself, and its setter can replace it with an array of any length.
        /// </summary>
        private byte[] m_hwSignature;
        private uint m_serialNo;
        private uint m_hardwareId;
        /// <summary>
        /// Packed firmware ID. readDeviceID and dll_SetControllerType derive from it the controller
        /// type (hex digit 4, or FFFF in the top four digits), the version string (top four hex
        /// digits), the algorithm version (top byte) and the SVN revision (low 12 bits).
        /// initCmdStruct, dll_WriteFlash and SetupFileSection compare it against fixed thresholds.
        /// </summary>
        private uint m_firmwareId;
        /// <summary>
        /// One-letter code "T", "S", "U", "R" or "X" decoded from the firmware ID. It stays null
        /// until readDeviceID or dll_SetControllerType runs, and until then the string comparisons
        /// in the command routines match no branch.
        /// </summary>
        private string m_ControllerType;
        private string m_FWVersion;
        /// <summary>
        /// Low 12 bits of the firmware ID. A value of 776 or more shortens the wait before palm
        /// reports are read, and water reports require it.
        /// </summary>
        private ushort m_SVNRevision;
        /// <summary>
        /// Number of touch records in a variable-length touch report, 10 by default. With
        /// m_NBytesTouch it gives the offset of the report time stamp, NTouch * NBytes + 1, which
        /// is 10 * 5 + 1 = 51 with the defaults.
        /// </summary>
        private uint m_NTouchPerReport;
        /// <summary>
        /// Bytes per record in the variable-length touch report: one status byte, then
        /// little-endian 16-bit X and Y values.
        /// </summary>
        private byte m_NBytesTouch;
        private ushort m_SVNAlgoRevision;
        private byte[] m_inBuffer;
        /// <summary>
        /// Row length of the image. ControllerGetZ reads m_Image[y * m_FrameWidth + x], so the
        /// image is treated as stored row by row with this many values per row.
        /// </summary>
        private ushort m_FrameWidth;
        private ushort m_FrameHeight;
        private ushort m_FirstCS;
        private ushort m_FirstCD;
        private ushort m_LastCS;
        private ushort m_LastCD;
        private ushort m_USB_DBG_CFG;
        /// <summary>
        /// Latest image samples, row by row. ControllerGetImg and ControllerGetZ read this array,
        /// and dll_m_Image exposes the reference itself.
        /// </summary>
        private ushort[] m_Image;
        /// <summary>
        /// Probe coordinates and enable flags for the four scope channels A to D. The constructor
        /// zeroes them through their properties and gives each channel a 64-sample buffer.
        /// </summary>
        private ushort m_chA_X;
        private ushort m_chA_Y;
        private ushort m_chB_X;
        private ushort m_chB_Y;
        private ushort m_chC_X;
        private ushort m_chC_Y;
        private ushort m_chD_X;
        private ushort m_chD_Y;
        private bool m_chA_en;
        private bool m_chB_en;
        private bool m_chC_en;
        private bool m_chD_en;
        /// <summary>
        /// Scope window start index and sample count, exposed read-only through Scope1stSampleIdx
        /// and ScopeSampleNb.
        /// </summary>
        private ushort m_Scope1stSampleIdx;
        private ushort m_ScopeSampleNb;
        private ushort[] m_ChA_Samples;
        private ushort[] m_ChB_Samples;
        private ushort[] m_ChC_Samples;
        private ushort[] m_ChD_Samples;
        /// <summary>
        /// Set to true for protocol version 2 and to false otherwise each time the controller type
        /// is decoded. The ImagePolling setter can change it between decodes, but the next decode
        /// overwrites it.
        /// </summary>
        private bool m_ImagePolling;
        /// <summary>
        /// Top byte of the firmware ID. The values 0x25 and 0x23 select protocol version 2, and any
        /// other value selects protocol version 1.
        /// </summary>
        private byte m_AlgoVersion;
        /// <summary>
        /// Stays 0 until the firmware ID is decoded, then becomes 1 or 2. It picks the command code
        /// set, the low codes such as 0x05 for version 1 and 0xA0-based codes such as 0xA5 for
        /// version 2. The palm report routines return false unless it is 2. While it is 0, the MOD
        /// routines return -1 and the debug interface routines send nothing.
        /// </summary>
        private byte m_ProtocolVersion;

        // Public members.
        public TouchesContainer m_TouchesContainer;
        /// <summary>
        /// Fixed 64-entry result tables, refilled by ControllerGetRegions, ControllerGetClusters
        /// and ControllerGetWaters. Each accepted reply first zeroes ID and State in every slot, so
        /// the first slot whose ID is 0 marks the end of valid entries.
        /// </summary>
        public PalmRegion_v2[] m_PalmRegions;
        public ushort m_PalmTxCounter;
        public PalmCluster[] m_PalmClusters;
        public PalmWater[] m_PalmWaters;
        /// <summary>
        /// Parameter list used by the dll_ random access routines. Null means no list is loaded,
        /// and those routines then return false, 0 or an empty string.
        /// </summary>
        public RandomAccessParameter[] m_RandomAccessParameters;
        /// <summary>
        /// For protocol 1 this flag is set only after the device confirms the debug interface. For
        /// protocol 2 and for slave controllers it is set as soon as the request goes out, or
        /// without any request at all. The start and stop routines check it so they do not send a
        /// repeated request.
        /// </summary>
        public bool m_DebugInterfaceOpen;
        public bool m_DeviceBootReady;
        public string m_BoardType;
        public int m_RebootDevice;
        public bool m_AS1623_Limit;

        // Status flags.
        public bool Status_SoftReset;
        public bool Status_ParameterMode;
        public bool Status_FlashMode;
        public bool Status_UpdateFW;
        public bool Status_UpdatePFlash;
        public bool Status_UpdateRefImg;
        public bool Status_RetrievePFlash;
        public bool Status_RetrieveRefImg;
        public bool Status_AlgoEnable;
        public bool Status_CalibrationFull;
        public bool Status_CalibrationAuto;
        public bool Status_TouchesDetected;

        public byte Status_ResetCounter; public ushort Status_ImgSource; // CURRENT_IMAGE
        /// <summary>
        /// Channel for every command, feature request and touch report in this class. The debug
        /// interface routines check isDeviceAttached on it first.
        /// </summary>
        public UsbHid.usbHidCommunication m_HidTouch;
        /// <summary>
        /// Second channel. The debug interface routines start its streaming thread and poll its
        /// isActive state, and the flash routines receive it together with the touch channel.
        /// </summary>
        public UsbHid.usbHidCommunication m_HidCustom;
        /// <summary>
        /// Created only by openRandomAccessParameters and null until then. DestroySelsatiaDevice
        /// checks it for null before disposing it.
        /// </summary>
        public UsbHid.usbHidCommunication m_HidParams;
        public flash.Flash m_Flash;
        public parameters.Parameters m_Parameters;
        public parameters.HeadedParameters m_HeadedParameters;
        public BriteFen.FullScreen m_FullScreen;
        public byte[] m_DefinedPSW;

        // DSP running state.
        public bool DSP_Stopped;

        private int m_GEN_CONF;
        private int m_TEST0;
        private int m_DAQ_CONF10;
        private int m_DAQ_CONF14;
        private int m_DAQ_CONF15;
        private int m_FREQ_DIV;
        private int m_DAQ_CONF2;
        private int m_DAQ_CONF3;
        private int m_DAQ_CONF9;
        private int m_DAQ_CONF11;
        private int m_DAQ_CONF13;

        /// <summary>
        /// Current and previous touch sets served to library callers through the dll_ accessors.
        /// dll_GetTouch_Assign copies the current set into the previous one by matching touch IDs.
        /// </summary>
        public TouchesContainer m_Touches;
        public TouchesContainer m_prevTouches;

        /// <summary>
        /// SelsatiaDevice constructor.
        /// </summary>
        public SelsatiaDevice()
        {
            // Default initialization.
            m_currentImgSrc = 0;

            // Hardware signature.
            m_hwSignature = new byte[256];

            m_FW_MoreInfo = "No more info about firmware";

            // Number of concurrent touches.
            m_nTouchesMax = 10;

            // Number of touches per report.
            m_NTouchPerReport = 10;
            // Five bytes per record: a status byte with the ID in bits 3-7 and the tip switch in
            // bit 0, then 16-bit X and Y values.
            m_NBytesTouch = 5;

            // Create the container of touch points.
            m_TouchesContainer = new TouchesContainer(m_nTouchesMax);

            // Default algorithm version.
            m_AlgoVersion = 0;

            // Default protocol version.
            m_ProtocolVersion = 0;

            // Default image polling.
            m_ImagePolling = false;

            // Default frame width.
            m_FrameWidth = 48;

            // Default frame height.
            m_FrameHeight = 32;

            // Create HID request communication handlers.
            m_HidTouch = new UsbHid.usbHidCommunication(0, 0x02, 0x08, 65, 0);
            // The two channels differ in their first and third constructor arguments. m_HidParams,
            // created later, uses m_HidTouch's arguments except for the last one.
            m_HidCustom = new UsbHid.usbHidCommunication(1, 0x02, 0x05FB, 65, 0);

            // Add wake-up handlers to Touch Report interface.
            m_HidTouch.EventStartWakingUp += new EventHandler(CatchStartWakingUp);
            // The touch channel's wake-up notifications are re-raised as this object's own events,
            // so subscribers attach to the device object and never see the HID handler.
            m_HidTouch.EventStopWakingUp += new EventHandler(CatchStopWakingUp);

            // Create Parameters object.
            m_Parameters = new parameters.Parameters();
            // Both parameter objects exist from construction on. clearParameters uses m_Parameters
            // without a null check, and the dll_MOD_Set routines do the same with
            // m_HeadedParameters.
            m_HeadedParameters = new parameters.HeadedParameters();

            // Create Flash object.
            m_Flash = new flash.Flash();

            // Debug Interface is closed.
            m_DebugInterfaceOpen = false;

            // DSP_Stopped member variable.
            DSP_Stopped = false;

            // The channel settings are assigned through their properties. Each channel gets a
            // 64-sample buffer, and ChA_Samples to ChD_Samples hand out that buffer by reference.
            chA_X = 0;
            chA_Y = 0;
            chA_en = false;
            m_ChA_Samples = new ushort[64];
            chB_X = 0;
            chB_Y = 0;
            chB_en = false;
            m_ChB_Samples = new ushort[64];
            chC_X = 0;
            chC_Y = 0;
            chC_en = false;
            m_ChC_Samples = new ushort[64];
            chD_X = 0;
            chD_Y = 0;
            chD_en = false;
            m_ChD_Samples = new ushort[64];
            // The palm tables are fixed at 64 entries. The report parsers reject any reply whose
            // count is larger than the array length.
            m_PalmRegions = new PalmRegion_v2[64];
            m_PalmClusters = new PalmCluster[64];
            m_PalmWaters = new PalmWater[64];
            m_AS1623_Limit = false;

            // These two containers always hold 10 slots, whatever m_nTouchesMax is.
            m_Touches = new TouchesContainer(10);
            m_prevTouches = new TouchesContainer(10);
        }

        /// <summary>
        ///  Destructor method
        /// </summary>
        private void DestroySelsatiaDevice()
        {
            // Destroy all managed resources.
            if (m_HidTouch != null)
            {
                // Teardown, reached only through Dispose(true). It disposes the HID channels, the
                // parameter and flash objects and the two dll_ touch containers, then drops the
                // references to the sample and result arrays.
                m_HidTouch.Dispose();
            }
            if (m_HidCustom != null)
            {
                m_HidCustom.Dispose();
            }
            // The parameter channel exists only if openRandomAccessParameters ran, so it is
            // disposed only when present. The same null check protects each other owned object.
            if (m_HidParams != null)
            {
                m_HidParams.Dispose();
            }
            if (m_Parameters != null)
            {
                m_Parameters.Dispose();
            }
            if (m_Flash != null)
            {
                m_Flash.Dispose();
            }

            // These arrays hold plain managed data, so setting them to null only releases the
            // references for collection.
            if (m_inBuffer != null)
            {
                m_inBuffer = null;
            }
            if (m_Image != null)
            {
                m_Image = null;
            }

            if (m_ChA_Samples != null)
            {
                m_ChA_Samples = null;
            }

            if (m_ChB_Samples != null)
            {
                m_ChB_Samples = null;
            }

            if (m_ChC_Samples != null)
            {
                m_ChC_Samples = null;
            }

            if (m_ChD_Samples != null)
            {
                m_ChD_Samples = null;
            }

            if (m_RandomAccessParameters != null && m_RandomAccessParameters.Length > 0)
            {
                m_RandomAccessParameters = null;
            }

            // Free PalmRegion_v2 object.
            if (m_PalmRegions != null)
            {
                m_PalmRegions = null;
            }

            // Free PalmCluster object.
            if (m_PalmClusters != null)
            {
                m_PalmClusters = null;
            }

            // Only the two dll_ containers are disposed. m_TouchesContainer is left as it is.
            if (m_Touches != null)
            {

                m_Touches.Dispose();
            }
            if (m_prevTouches != null)
            {
                m_prevTouches.Dispose();
            }
        }

        /// <summary>
        /// Public interface to the flash operation (erase all/complete)
        /// </summary>
        public int PFlashOperation(flash.SetupConfigOpCode p_Operation)
        {
            // Passes the erase or complete request to the flash helper together with both HID
            // channels and the current controller type, and returns the helper's status code
            // unchanged. The controller type should already be decoded, or the helper receives
            // null.
            int retval = m_Flash.PFlashOperation(p_Operation, m_HidCustom, m_HidTouch, m_ControllerType);
            return retval;
        }

        /// <summary>
        /// EventNewImage handler.
        /// </summary>
        public event EventHandler EventNewImage;
        /// <summary>
        /// The delegate is copied into a local before the null test. A handler removed on another
        /// thread between the test and the call then cannot cause a null invocation. Every raise_
        /// method here follows the same pattern.
        /// </summary>
        protected void raise_EventNewImage(object sender, EventArgs e)
        {
            EventHandler handler;
            handler = EventNewImage;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Starts DEBUG interface.
        /// (which enable to start streaming images).
        /// </summary>
        public void ControllerStartDebugInterface()
        {
            // Returns silently when the touch channel is not attached. Callers learn the outcome
            // only through DebugInterfaceOpen and the EventDbgIFOpened notification.
            if (m_HidTouch.isDeviceAttached() == false)
                return;

            // Slave doesn't have this function.
            if (ControllerType == "S")
            {
                // Slave controllers get no request at all. The flag is set so the rest of the
                // program treats the interface as open.
                m_DebugInterfaceOpen = true;
                return;
            }

            // TimeOut delay in ms.
            ushort timeout = 2000;
            // Nothing is done when the flag already reads open, so a repeated call sends no
            // duplicate request.
            if (m_DebugInterfaceOpen == false && m_HidTouch.isDeviceAttached() == true)
            {
                // Protocol 1 handshake, in this order: start the custom channel's stream, wake a T
                // controller, announce the attempt, send command 0x05 with value 1 over the touch
                // channel, then wait up to timeout ms for the custom channel.
                if (m_ProtocolVersion == 1)
                {
                    // Start 'customHid' thread.
                    if (m_HidCustom.threadRunning == false)
                    {
                        // The stream is started only when its thread is not already running, so
                        // this routine never starts a second one.
                        m_HidCustom.enableStreaming();
                    }
                    // Wake Up the device
                    if (ControllerType == "T")
                    {
                        // If waking fails, the routine returns before EventDbgIFOpening is raised,
                        // and the flag stays false.
                        if (!m_HidTouch.WakeUp_Device())
                        {
                            return;
                        }
                    }

                    // Notify the application that debug interface will be open.
                    raise_EventDbgIFOpening(this, EventArgs.Empty);

                    // Wait 10ms before to send request cmd to the device.
                    Module1.Sleep(10);
                    // Send request.
                    ControllerSendCommand(m_HidTouch, 0x05, 1);
                    // Begin waiting for debug interface response.
                    m_HidCustom.isActive(true);
                    // The wait is timed with Module1.clock against the 2000 ms timeout. For
                    // example, begin_tick 10000 allows polling until the clock reaches 12000.
                    int begin_tick = Module1.clock();
                    // Wait response or timeout (2 sec max.).
                    while (m_HidCustom.isActive() == false && Module1.clock() < (begin_tick + timeout))
                    {
                        // The message queue is pumped on every pass so a calling UI keeps handling
                        // input during the busy wait.
                        System.Windows.Forms.Application.DoEvents();
                    }

                    // If timeout.
                    if (Module1.clock() >= begin_tick + timeout)
                    {
                        // Notify the application that the attempt failed.
                        raise_EventDbgIFOpened(this, EventArgs.Empty);
                    }
                    // Valid response from device.
                    else
                    {
                        // Notify the application that debug interface is open.
                        raise_EventDbgIFOpened(this, EventArgs.Empty);

                        // EventDbgIFOpened is raised on both outcomes, but only this branch sets
                        // the flag. Subscribers tell success from timeout by reading
                        // DebugInterfaceOpen.
                        m_DebugInterfaceOpen = true;
                    }
                }
                // Case ETP.
                else if (m_ProtocolVersion == 2)
                {
                    // Protocol 2 sends command 0xA5 with value 1 and waits for no confirmation.
                    // The flag is set as soon as the command is sent.
                    ControllerSendCommand(m_HidTouch, 0xA5, 1);
                    m_DebugInterfaceOpen = true;
                }
            }
        }

        /// <summary>
        /// Stops DEBUG interface.
        /// (which disable to start streaming images).
        /// </summary>
        public void ControllerStopDebugInterface()
        {
            int i;

            // Same guards as the start routine: with no attached touch channel, nothing changes.
            if (m_HidTouch.isDeviceAttached() == false)
                return;

            // Slave doesn't have this function.
            if (ControllerType == "S")
            {
                // Slave controllers again get no command. Only the flag is cleared.
                m_DebugInterfaceOpen = false;
                return;
            }

            if (m_DebugInterfaceOpen == true && m_HidTouch.isDeviceAttached() == true)
            {
                if (m_ProtocolVersion == 1)
                {
                    // Protocol 1 shutdown: send 0x05 with value 0, then wait up to 2000 ms for the
                    // custom channel to stop reporting itself active.
                    ControllerSendCommand(m_HidTouch, 0x05, 0);

                    m_HidCustom.isActive(true);

                    int begin_tick = Module1.clock();
                    // Polls while isActive() returns true, pumping messages, until it turns false
                    // or 2000 ms have passed.
                    while (m_HidCustom.isActive() == true && Module1.clock() < begin_tick + 2000)
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }

                    if (Module1.clock() >= begin_tick + 2000)
                    {
                        // If a timeout has occurred,
                        // it's a bad sign.
                        // Ideally we should ask the device if it is
                        // still in debug mode.
                        return;
                    }

                    // Once the channel reports inactive, the routine waits another 50 steps of 10
                    // ms, about 500 ms, pumping messages, before clearing the flag. On a timeout
                    // it has already returned above, and the flag stays true.
                    for (i = 0; i < 500; i += 10)
                    {
                        Module1.Sleep(10);
                        System.Windows.Forms.Application.DoEvents();
                    }

                    m_DebugInterfaceOpen = false;
                }
                // Case ETP.
                else if (m_ProtocolVersion == 2)
                {
                    // Protocol 2 sends 0xA5 with value 0 and clears the flag at once.
                    ControllerSendCommand(m_HidTouch, 0xA5, 0);
                    m_DebugInterfaceOpen = false;
                }
            }
        }

        /// <summary>
        /// EventStartWakingUp handler.
        /// </summary>
        public event EventHandler EventStartWakingUp;
        /// <summary>
        /// Raised from CatchStartWakingUp, which the constructor subscribes to
        /// m_HidTouch.EventStartWakingUp.
        /// </summary>
        protected void raise_EventStartWakingUp(object sender, EventArgs e)
        {
            EventHandler handler;
            handler = EventStartWakingUp;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// EventStopWakingUp handler.
        /// </summary>
        public event EventHandler EventStopWakingUp;
        protected void raise_EventStopWakingUp(object sender, EventArgs e)
        {
            EventHandler handler;
            handler = EventStopWakingUp;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// EventDbgIFOpening handler.
        /// </summary>
        public event EventHandler EventDbgIFOpening;
        /// <summary>
        /// Raised just before the protocol 1 debug request is sent, and for T controllers only
        /// after a successful wake-up.
        /// </summary>
        protected void raise_EventDbgIFOpening(object sender, EventArgs e)
        {
            EventHandler handler;
            handler = EventDbgIFOpening;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// EventDbgIFOpened handler.
        /// </summary>
        public event EventHandler EventDbgIFOpened;
        /// <summary>
        /// Raised when the protocol 1 debug handshake ends, both on confirmation and on timeout.
        /// </summary>
        protected void raise_EventDbgIFOpened(object sender, EventArgs e)
        {
            EventHandler handler;
            handler = EventDbgIFOpened;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Converts StartWakingUp event.
        /// </summary>
        public void CatchStartWakingUp(object Sender, EventArgs e)
        {
            // Re-raises with this device as the sender in place of the HID handler, so subscribers
            // can cast the sender to the device object.
            raise_EventStartWakingUp(this, EventArgs.Empty);
        }

        /// <summary>
        /// Converts StopWakingUp event.
        /// </summary>
        public void CatchStopWakingUp(object Sender, EventArgs e)
        {
            raise_EventStopWakingUp(this, EventArgs.Empty);
        }

        /// <summary>
        /// Initializes a protocol command.
        /// </summary>
        public unsafe void initCmdStruct(DspCmdStruct* s)
        {
            // Chooses the report ID from the upper 16 bits of the firmware ID. For example,
            // 0x13150000 / 0x10000 = 0x1315, which is at least 0x1314, so the ID is 0xF1.
            // 0x13100000 gives 0x1310, which falls back to 0x04.
            if (m_firmwareId / 0x10000 >= 0x1314)
            {
                s->reportId = 0xF1;
            }
            else
            {
                s->reportId = 0x04;
            }
            // The sequence number, the flag and both command bytes are preset to 0xFF. The cmd
            // bytes are signed, so the unchecked cast stores 0xFF as -1.
            s->seqNum = 0xFF;
            s->flag = 0xFF;
            for (int i = 0; i < 2; i++)
            {
                s->cmd[i] = unchecked((sbyte)0xFF);
            }
        }

        /// <summary>
        /// Sends a command to the touch interface.
        /// </summary>
        public void ControllerSendCommand(byte cmd, ushort val)
        {
            // Convenience overload that always sends on the touch channel. The three-argument form
            // it calls takes the channel explicitly.
            ControllerSendCommand(m_HidTouch, cmd, val);
        }

        /// <summary>
        /// Gets latest touch report.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public unsafe bool ControllerGetTouches(TouchesContainer p_Touches)
        {
            // Reads one pending touch report into p_Touches and returns true only when a report
            // was read and decoded. The pending report length selects the layout. 62 and 82 bytes
            // are fixed layouts of ten records. Any other non-zero length is the variable layout,
            // which starts with report ID 0x01. Controller types other than T, U and S return
            // false.
            ushort i;
            byte* ptr;
            ushort index;
            ushort tmp_2;
            ushort tmp;
            byte tmp1;
            int j;
            byte id;
            byte contact_count;
            ushort position = 0;
            byte[] contacts = null;
            byte[] testData = null;

            byte tipSwitch;

            position = 0;
            tmp = 0;
            tmp_2 = 0;
            contact_count = 0;

            position = 0;
            // Clears ID, position, pressure, time and tip switch in the first m_nTouchesMax slots
            // before any read, so a failed read leaves empty slots rather than stale touches. xu,
            // yu, TimeStamp and nTotal are not cleared here.
            for (i = 0; i < m_nTouchesMax; i += 1)
            {
                p_Touches.touches[i].ID = 0;
                p_Touches.touches[i].x = 0.0f;
                p_Touches.touches[i].y = 0.0f;
                p_Touches.touches[i].z = 0;
                p_Touches.touches[i].t = 0;
                p_Touches.touches[i].tipsw = false;
            }

            /* customHid for Touch Controllers*/
            if ((ControllerType == "T") || (ControllerType == "U"))
            {
                /* First True report(Titan515) or fake report(Titan566) */
                if (m_HidTouch.getInBufLen() == 62)
                {
                    // 62-byte layout: report ID, then ten 6-byte records (status, ID, X low, X
                    // high, Y low, Y high), then the contact count. 1 + 10 * 6 = 61, so the count
                    // is the last byte. The status byte is not decoded on this path, so tipsw
                    // keeps the false set by the clearing loop.
                    ptr = (byte*)Module1.malloc(62);
                    position = 0;
                    // A failed read frees the buffer and returns false. Unlike the other T and U
                    // branches, this one leaves m_TouchesContainer untouched.
                    if (m_HidTouch.read_bytes(ptr, 62) == false)
                    {
                        Module1.free(ptr);
                        return false;
                    }

                    /* ReportID + touch reports always on 62 Bytes */
                    tmp1 = *(ptr + position);
                    position++;
                    for (index = 0; index < 10; index++)
                    {
                        /* Confidence, TipSwitch */
                        tmp1 = *(ptr + position);
                        position++;

                        /* ID */
                        id = *(ptr + position);
                        // The ID is stored as sent. Records go to slots 0 to 9 in report order,
                        // not by ID.
                        p_Touches.touches[index].ID = id;
                        position++;
                        /* X,Y */
                        tmp = *(ptr + position);
                        position++;
                        // Values are little-endian 16-bit, low byte first. For example, bytes 0x00
                        // 0x40 give 0x4000.
                        tmp = (ushort)(tmp + (*(ptr + position) << 8));
                        position++;
                        tmp_2 = *(ptr + position);
                        position++;
                        tmp_2 = (ushort)(tmp_2 + (*(ptr + position) << 8));
                        position++;
                        p_Touches.touches[index].xu = tmp;
                        p_Touches.touches[index].yu = tmp_2;
                        // Positions are divided by 0x7FFF, so 0x4000 gives about 0.5 and 0x7FFF
                        // gives 1.0. All 16 bits are kept on this path, so raw values above 0x7FFF
                        // give more than 1.0.
                        p_Touches.touches[index].x = (float)tmp / 0x7FFF;
                        p_Touches.touches[index].y = (float)tmp_2 / 0x7FFF;
                        // Pressure is not part of the report. Every decoded record gets 0xFF.
                        p_Touches.touches[index].z = 0xFF;
                    }
                    /* ContactCount */
                    tmp1 = *(ptr + position);
                    // nTotal is taken straight from the final byte and is not checked against the
                    // records.
                    p_Touches.nTotal = tmp1;
                    position++;
                }
                else if (m_HidTouch.getInBufLen() == 82)
                {
                    // Allocate temp pool for HID report
                    ptr = (byte*)Module1.malloc(82);
                    // 82-byte layout: the same as the 62-byte layout, but each record ends with a
                    // 16-bit time stamp. 1 + 10 * 8 = 81, so the contact count is again the last
                    // byte.
                    position = 0;
                    if (m_HidTouch.read_bytes(ptr, 82) == false)
                    {
                        /* when device is disconnected from usb device, selsatia application crashed for buffer overflow */
                        Module1.free(ptr);
                        return false;
                    }

                    /* ReportID + touch reports always on 82 Bytes */
                    tmp1 = *(ptr + position);
                    position++;
                    for (index = 0; index < 10; index++)
                    {
                        /* Confidence, TipSwitch */
                        tmp1 = *(ptr + position);
                        position++;

                        /* ID */
                        id = *(ptr + position);
                        p_Touches.touches[index].ID = id;
                        position++;
                        /* X,Y */
                        tmp = *(ptr + position);
                        position++;
                        tmp = (ushort)(tmp + (*(ptr + position) << 8));
                        position++;
                        tmp_2 = *(ptr + position);
                        position++;
                        tmp_2 = (ushort)(tmp_2 + (*(ptr + position) << 8));
                        position++;
                        p_Touches.touches[index].xu = tmp;
                        p_Touches.touches[index].yu = tmp_2;
                        p_Touches.touches[index].x = (float)tmp / 0x7FFF;
                        p_Touches.touches[index].y = (float)tmp_2 / 0x7FFF;
                        p_Touches.touches[index].z = 0xFF;
                        /* TimeStamp */
                        {
                            // Per-record time stamp, low byte first, stored in t.
                            ushort timestamp = (ushort)(*(ptr + position) | (*(ptr + position + 1) << 8));
                            p_Touches.touches[index].t = timestamp;
                            position += 1;
                            position += 1;
                        }
                    }
                    /* ContactCount */
                    tmp1 = *(ptr + position);
                    p_Touches.nTotal = tmp1;
                    position++;
                }
                else
                {
                    // A zero length means no report is pending. m_TouchesContainer.Assign is
                    // called with the cleared p_Touches, and false is returned.
                    if (m_HidTouch.getInBufLen() == 0)
                    {
                        m_TouchesContainer.Assign(p_Touches);
                        return false;
                    }

                    // Allocate temp pool for HID report
                    ptr = (byte*)Module1.malloc((uint)m_HidTouch.getInBufLen());
                    testData = new byte[m_HidTouch.getInBufLen()];
                    position = 0;
                    if (m_HidTouch.read_bytes(ptr, (ushort)m_HidTouch.getInBufLen()) == false)
                    {
                        /* when device is disconnected from usb device, selsatia application crashed for buffer overflow */
                        Module1.free(ptr);
                        m_TouchesContainer.Assign_By_ID(p_Touches);
                        return false;
                    }

                    for (j = 0; j < testData.Length; j++)
                    {
                        testData[j] = *(ptr + j);
                    }
                    // Variable layout: byte 0 must be report ID 0x01. Any other value frees the
                    // buffer, updates m_TouchesContainer by ID and returns false.
                    tmp1 = *(ptr + position);
                    position++;

                    /* Only for multitouch devices */
                    if (tmp1 != 0x01)
                    {
                        Module1.free(ptr);
                        m_TouchesContainer.Assign_By_ID(p_Touches);
                        return false;
                    }

                    /* Report TimeStamp */
                    p_Touches.TimeStamp = (ushort)(*(ptr + (m_NTouchPerReport * m_NBytesTouch + 1)) | (*(ptr + (m_NTouchPerReport * m_NBytesTouch + 2)) << 8));

                    // The report time stamp sits right after the records, at bytes 51 and 52 with
                    // the defaults, and is copied into the t field of every decoded record. The
                    // loop bound comes from the byte-sized NTouchPerReport property, while the
                    // offset uses the field directly.
                    for (index = 0; index < NTouchPerReport; index++)
                    {
                        tmp1 = *(ptr + position);
                        position++;

                        // Status byte: bits 3-7 hold the ID and bit 0 the tip switch. For example,
                        // 0x19 = 0b00011001 gives ID 3 with the tip switch set, stored in slot 2.
                        id = (byte)((tmp1 >> 3) & 0x1F);
                        // An ID above m_nTouchesMax aborts the whole report. An ID equal to
                        // m_nTouchesMax is accepted and lands in the last slot after the minus one
                        // below.
                        if (id > m_nTouchesMax)
                        {
                            Module1.free(ptr);
                            m_TouchesContainer.Assign_By_ID(p_Touches);
                            return false;
                        }

                        // ID 0 marks an empty record. Its four coordinate bytes are skipped so
                        // position stays aligned on the 5-byte records.
                        if (id == 0)
                        {
                            position += 4;
                            continue;
                        }

                        // Count real touchpoints.
                        contact_count++;

                        // Touches are placed by ID, in slot ID - 1, so a given ID maps to the same
                        // slot in every report.
                        id = (byte)(id - 1);

                        if ((tmp1 & 0x01) == 0x01)
                        {
                            p_Touches.touches[id].tipsw = true;
                        }
                        else
                        {
                            p_Touches.touches[id].tipsw = false;
                        }

                        p_Touches.touches[id].ID = (byte)(id + 1);
                        tmp = *(ptr + position);
                        position++;
                        // Only the low seven bits of each high byte are kept, so coordinates are
                        // at most 0x7FFF and normalize to at most 1.0.
                        tmp = (ushort)(tmp + ((*(ptr + position) & 0x7F) << 8));
                        position++;
                        tmp_2 = *(ptr + position);
                        position++;
                        tmp_2 = (ushort)(tmp_2 + ((*(ptr + position) & 0x7F) << 8));
                        position++;
                        p_Touches.touches[id].xu = tmp;
                        p_Touches.touches[id].yu = tmp_2;
                        p_Touches.touches[id].x = (float)(tmp) / 0x7FFF;
                        p_Touches.touches[id].y = (float)tmp_2 / 0x7FFF;
                        p_Touches.touches[id].z = 0xFF;
                        p_Touches.touches[id].t = p_Touches.TimeStamp;
                    }
                    /* TimeStamp */
                    position += 2;
                    // After ten records position is 51, and skipping the two time stamp bytes
                    // reaches the count byte at 53. A zero count adds the decoded IDs to nTotal,
                    // which was not cleared on entry and still holds its earlier value. A non-zero
                    // count replaces nTotal.
                    if (*(ptr + position) == 0)
                    {
                        /* add real touchpoint count to the value reported from fake report */
                        p_Touches.nTotal = (byte)(p_Touches.nTotal + contact_count);
                    }
                    else
                    {
                        /* this path is not to be occurred in protocol V2.3 because this is for v2.2 */
                        p_Touches.nTotal = *(ptr + position);
                    }
                }
                // Every successful T or U path frees the unmanaged buffer here and updates
                // m_TouchesContainer by ID before returning true.
                Module1.free(ptr);
                m_TouchesContainer.Assign_By_ID(p_Touches);
                return true;
            }
            else
            {
                /* customHid for Slave Device */
                if (m_ControllerType == "S")
                {
                    /* Slave True report*/
                    if (m_HidTouch.getInBufLen() == 62)
                    {
                        // Slave 62-byte layout: the same as the T and U layout, except that bit 4
                        // of each status byte sets the tip switch. For example, 0x10 or 0x11 gives
                        // true and 0x01 gives false.
                        ptr = (byte*)Module1.malloc(62);
                        position = 0;
                        if (m_HidTouch.read_bytes(ptr, 62) == false)
                        {
                            Module1.free(ptr);
                            return false;
                        }

                        /* ReportID + touch reports always on 62 Bytes */
                        tmp1 = *(ptr + position);
                        position++;
                        for (index = 0; index < 10; index++)
                        {
                            tipSwitch = *(ptr + position);
                            if ((tipSwitch & 0x10) == 0x10)
                            {
                                p_Touches.touches[index].tipsw = true;
                            }
                            else
                            {
                                p_Touches.touches[index].tipsw = false;
                            }
                            position++;

                            /* ID */
                            id = *(ptr + position);
                            p_Touches.touches[index].ID = id;
                            position++;

                            /* X,Y */
                            tmp = *(ptr + position);
                            position++;
                            tmp = (ushort)(tmp + (*(ptr + position) << 8));
                            position++;
                            tmp_2 = *(ptr + position);
                            position++;
                            tmp_2 = (ushort)(tmp_2 + (*(ptr + position) << 8));
                            position++;
                            p_Touches.touches[index].xu = tmp;
                            p_Touches.touches[index].yu = tmp_2;
                            p_Touches.touches[index].x = (float)tmp / 0x7FFF;
                            p_Touches.touches[index].y = (float)tmp_2 / 0x7FFF;
                            p_Touches.touches[index].z = 0xFF;
                        }
                        /* ContactCount */
                        tmp1 = *(ptr + position);
                        p_Touches.nTotal = tmp1;
                        position++;
                    }
                    else
                    {
                        // A zero length returns false without updating m_TouchesContainer.
                        if (m_HidTouch.getInBufLen() == 0)
                        {
                            return false;
                        }
                        // Allocate temp pool for HID report
                        ptr = (byte*)Module1.malloc((uint)m_HidTouch.getInBufLen());
                        contacts = new byte[m_HidTouch.getInBufLen()];
                        position = 0;

                        // clear p_touches.
                        for (index = 0; index < m_nTouchesMax; index += 1)
                        {
                            p_Touches.touches[index].ID = 0;
                            p_Touches.touches[index].x = 0.0f;
                            p_Touches.touches[index].y = 0.0f;
                            p_Touches.touches[index].z = 0;
                            p_Touches.touches[index].t = 0;
                            p_Touches.touches[index].tipsw = false;
                        }

                        position = 0;
                        if (m_HidTouch.read_bytes(ptr, (ushort)m_HidTouch.getInBufLen()) == false)
                        {
                            /* when device is disconnected from usb device, selsatia application crashed for buffer overflow */
                            Module1.free(ptr);
                            return false;
                        }

                        for (j = 0; j < contacts.Length; j++)
                        {
                            if ((j % 5) == 1)
                            {
                                id = *(ptr + j);
                                contacts[j] = (byte)((id >> 3) & 0x1F);
                            }
                            else
                            {
                                contacts[j] = *(ptr + j);
                            }
                        }

                        // From here the slave variable layout is decoded like the T and U one:
                        // report ID 0x01, then 5-byte records with the ID in bits 3-7, the tip
                        // switch in bit 0 and 15-bit coordinates. Failures free the buffer and
                        // return false without updating m_TouchesContainer.
                        tmp1 = *(ptr + position);
                        position++;

                        /* Only for multitouch devices */
                        if (tmp1 != 0x01)
                        {
                            Module1.free(ptr);
                            return false;
                        }
                        for (index = 0; index < NTouchPerReport; index++)
                        {
                            tmp1 = *(ptr + position);
                            position++;

                            id = (byte)((tmp1 >> 3) & 0x1F);
                            if (id > m_nTouchesMax)
                            {
                                Module1.free(ptr);
                                return false;
                            }

                            if (id == 0)
                            {
                                position += 4;
                                continue;
                            }

                            // Count real touchpoints.
                            contact_count++;

                            id = (byte)(id - 1);

                            if ((tmp1 & 0x01) == 0x01)
                            {
                                p_Touches.touches[id].tipsw = true;
                            }
                            else
                            {
                                p_Touches.touches[id].tipsw = false;
                            }

                            p_Touches.touches[id].ID = (byte)(id + 1);
                            tmp = *(ptr + position);
                            position++;
                            tmp = (ushort)(tmp + ((*(ptr + position) & 0x7F) << 8));
                            position++;
                            tmp_2 = *(ptr + position);
                            position++;
                            tmp_2 = (ushort)(tmp_2 + ((*(ptr + position) & 0x7F) << 8));
                            position++;
                            // Unlike the T and U path, this path writes only the normalized
                            // positions. xu and yu are not written.
                            p_Touches.touches[id].x = (float)tmp / 0x7FFF;
                            p_Touches.touches[id].y = (float)tmp_2 / 0x7FFF;
                            p_Touches.touches[id].z = 0xFF;
                            // Each record's t is read directly from the report time stamp bytes.
                            // p_Touches.TimeStamp itself is not updated on this path.
                            p_Touches.touches[id].t = (ushort)(*(ptr + (m_NTouchPerReport * m_NBytesTouch + 1)) | (*(ptr + (m_NTouchPerReport * m_NBytesTouch + 2)) << 8));
                        }

                        /* TimeStamp */
                        position += 2;
                        // Same count rule as the T and U path: a zero count adds the decoded
                        // records to the earlier nTotal, and a non-zero count replaces it.
                        if (*(ptr + position) == 0)
                        {
                            /* add real touchpoint count to the value reported from fake report */
                            p_Touches.nTotal = (byte)(p_Touches.nTotal + contact_count);
                        }
                        else
                        {
                            /* this path is not to be occurred in protocol V4 because this is for v4.2 */
                            p_Touches.nTotal = *(ptr + position);
                        }
                    }

                }
                else
                {
                    // Error.
                    // Sent report not identified.
                    return false;
                }

                // Slave reports are copied into m_TouchesContainer with Assign, not Assign_By_ID.
                // Every path that reaches this line has allocated ptr.
                Module1.free(ptr);
                m_TouchesContainer.Assign(p_Touches);
                return true;
            }
        }

        /// <summary>
        /// Gets latest image report.
        /// </summary>
        public void ControllerGetImg(ushort[] touchImg, [MarshalAs(UnmanagedType.I1)] bool p_Premium)
        {
            // The image is refreshed through updateImageData only when p_Premium is true.
            // Otherwise the stored m_Image is copied as it is. A failed refresh leaves touchImg
            // unchanged.
            if (p_Premium == true && updateImageData() == false)
            {
                return;
            }

            if (m_Image == null || touchImg == null)
            {
                return;
            }

            // Copies the shorter of the two lengths. A smaller caller buffer receives only the
            // leading samples, and a larger one keeps its old values past the copied part.
            Array.Copy(m_Image, touchImg, Math.Min(m_Image.Length, touchImg.Length));
        }

        /// <summary>
        /// Gets latest image report.
        /// </summary>
        public void ControllerGetImg(ushort[] touchImg)
        {
            // This overload always refreshes first, and returns without copying when the refresh
            // fails.
            if (updateImageData() == false)
            {
                return;
            }

            if (touchImg == null)
            {
                return;
            }

            Array.Copy(m_Image, touchImg, Math.Min(m_Image.Length, touchImg.Length));
        }

        /// <summary>
        /// Gets a point Z value.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public bool ControllerGetZ(ushort p_X, ushort p_Y, ref ushort p_Z)
        {
            ushort i;

            // Row-by-row index. With the default 48-column frame, x = 5 and y = 2 give 2 * 48 + 5
            // = 101. If no image is stored or the index is out of range, the routine returns false
            // and leaves p_Z unchanged.
            i = (ushort)(p_Y * m_FrameWidth + p_X);
            if (m_Image == null || i < 0 || i >= m_Image.Length)
            {
                return false;
            }

            p_Z = m_Image[i];
            return true;
        }

        /// <summary>
        /// Gets Palm Clusterss report
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public bool ControllerGetClusters()
        {
            ushort index;
            byte[] buffer;
            int i;
            byte[] request = null;

            request = null;
            buffer = null;

            // Palm reports exist only for protocol version 2. Other versions return false without
            // any USB traffic.
            if (m_ProtocolVersion != 2)
            {
                return false;
            }

            else
            {
                // Feature request for report 7: bytes 0xC2 0x01 0x9F 0x00, then the report number,
                // padded with zeros to the feature report length. The regions and waters routines
                // send the same header with 8 and 9.
                request = new byte[m_HidTouch.getFeatureByteLength()];
                request[0] = 0xC2;
                request[1] = 0x01;
                request[2] = 0x9f;
                request[3] = 0x00;
                request[4] = 7;

                // A failed feature write returns false before any wait or read.
                if (m_HidTouch.hid_set_feature(request) == false)
                {
                    return false;
                }

                // Firmware with an SVN revision below 776 gets a 6 ms wait before the reply is
                // read. Newer firmware gets 1 ms.
                if (SVNRevision < 776)
                {
                    System.Threading.Thread.Sleep(6);
                }
                else
                {
                    System.Threading.Thread.Sleep(1);
                }

                bool isSuccess = false;
                // ControllerGetBuffer supplies the reply. Both isSuccess and a non-empty buffer
                // are needed to go on.
                buffer = ControllerGetBuffer(ref isSuccess);

                if (!isSuccess || buffer.Length == 0)
                {
                    return false;
                }

                index = 0;
                // Check the received data size to prevent the memory access crash.
                if (buffer.Length < 2)
                {
                    return false;
                }

                // The reply must carry the report number at byte 0, or at byte 1 after one leading
                // byte. For example, [0x00, 7, 3, ...] starts reading at index 2 and gives a count
                // of 3.
                if (buffer[index] != 7)
                {
                    if (buffer[1] == 7)
                    {
                        index += 2;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    index++;
                }

                byte numCluster;
                numCluster = buffer[index];
                index++;

                // Check numCluster to prevent the memory access (access violation) crash.
                if (numCluster > m_PalmClusters.Length)
                {
                    return false;
                }

                // A count larger than the 64-entry table rejects the reply before the table is
                // touched, so the earlier results remain. Otherwise every slot's ID and State is
                // reset before the new records are written.
                for (i = 0; i < m_PalmClusters.Length; i++)
                {
                    // Initialize m_PalmClusters to prevent the useless data.
                    m_PalmClusters[i].State = 0;
                    m_PalmClusters[i].ID = 0;
                }

                // Each cluster record is 10 bytes: ID, state, then C0, R0, C1 and R1 as
                // little-endian 16-bit values. A record that would run past the end of the buffer
                // ends the loop early, and the call still returns true with the records read so
                // far.
                for (i = 0; i < numCluster; i++)
                {
                    // Check the data size to prevent the memory access (access violation) crash.
                    if (index + 10 > buffer.Length)
                        break;

                    byte cluster_id;
                    cluster_id = buffer[index];
                    m_PalmClusters[i].ID = cluster_id;
                    index++;
                    // Check whether ID is assigned to this result.
                    if (m_PalmClusters[i].ID == 0)
                    {
                        // An ID of 0 ends parsing. That slot keeps ID 0 and, from the reset, State
                        // 0.
                        break;
                    }

                    byte cluster_state;
                    cluster_state = buffer[index];
                    m_PalmClusters[i].State = cluster_state;
                    index++;
                    // Low byte first: bytes 0x34 0x12 give 0x1234.
                    m_PalmClusters[i].C0 = (ushort)((buffer[index + 1] << 8) + buffer[index]);
                    index += 2;
                    m_PalmClusters[i].R0 = (ushort)((buffer[index + 1] << 8) + buffer[index]);
                    index += 2;
                    m_PalmClusters[i].C1 = (ushort)((buffer[index + 1] << 8) + buffer[index]);
                    index += 2;
                    m_PalmClusters[i].R1 = (ushort)((buffer[index + 1] << 8) + buffer[index]);
                    index += 2;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets Palm Regions v2 report
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public bool ControllerGetRegions()
        {
            ushort index;
            byte[] buffer;
            int i;
            byte[] request = null;

            request = null;
            buffer = null;

            // Same protocol check, request header and revision-based wait as
            // ControllerGetClusters, with report number 8.
            if (m_ProtocolVersion != 2)
            {
                return false;
            }
            else
            {
                request = new byte[m_HidTouch.getFeatureByteLength()];
                request[0] = 0xC2;
                request[1] = 0x01;
                request[2] = 0x9f;
                request[3] = 0x00;
                request[4] = 8;

                if (m_HidTouch.hid_set_feature(request) == false)
                {
                    return false;
                }

                if (SVNRevision < 776)
                {
                    System.Threading.Thread.Sleep(6);
                }
                else
                {
                    System.Threading.Thread.Sleep(1);
                }

                bool isSuccess = false;
                buffer = ControllerGetBuffer(ref isSuccess);

                // If received an empty report, return.
                if (!isSuccess || buffer.Length == 0)
                {
                    return false;
                }

                index = 0;
                // Check the received data size to prevent the memory access crash.
                if (buffer.Length < 2)
                {
                    return false;
                }
                if (buffer[index] != 8)
                {
                    if (buffer[1] == 8)
                    {
                        index += 2;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    index++;
                }

                byte numRegions;
                numRegions = buffer[index];
                index++;

                // Check numRegions to prevent the memory access (access violation) crash.
                if (numRegions > m_PalmRegions.Length)
                {
                    return false;
                }

                // Besides ID and State, IsValid is reset to false in every slot.
                for (i = 0; i < m_PalmRegions.Length; i++)
                {
                    m_PalmRegions[i].IsValid = false;
                    // Initialize m_PalmRegions to prevent the useless data.
                    m_PalmRegions[i].State = 0;
                    m_PalmRegions[i].ID = 0;
                }

                // Region records are 12 bytes: ID, state, then C0, R0, C1, R1 and Area as
                // little-endian 16-bit values. The early exits match the cluster parser.
                for (i = 0; i < numRegions; i++)
                {
                    // Check the data size to prevent the memory access (access violation) crash.
                    if (index + 12 > buffer.Length)
                        break;

                    byte region_id;
                    region_id = buffer[index];
                    m_PalmRegions[i].ID = region_id;
                    index++;
                    // Check whether ID is assigned to this result.
                    if (m_PalmRegions[i].ID == 0)
                    {
                        break;
                    }

                    byte region_state;
                    region_state = buffer[index];
                    m_PalmRegions[i].State = region_state;
                    index++;
                    m_PalmRegions[i].C0 = (ushort)((buffer[index + 1] << 8) + buffer[index]);
                    index += 2;
                    m_PalmRegions[i].R0 = (ushort)((buffer[index + 1] << 8) + buffer[index]);
                    index += 2;
                    m_PalmRegions[i].C1 = (ushort)((buffer[index + 1] << 8) + buffer[index]);
                    index += 2;
                    m_PalmRegions[i].R1 = (ushort)((buffer[index + 1] << 8) + buffer[index]);
                    index += 2;
                    // Area is the one field beyond the cluster layout.
                    m_PalmRegions[i].Area = (ushort)((buffer[index + 1] << 8) + buffer[index]);
                    index += 2;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets Palm Waters report
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public bool ControllerGetWaters()
        {
            ushort index;

            byte[] buffer;
            int i;
            byte[] request = null;

            request = null;
            buffer = null;

            // Water reports need protocol version 2 and an SVN revision of 776 or higher. With an
            // older revision no request is sent. The wait is always 1 ms, and the report number is
            // 9.
            if (m_ProtocolVersion != 2)
            {
                return false;
            }

            if (SVNRevision < 776)
            {
                return false;
            }
            else
            {
                request = new byte[m_HidTouch.getFeatureByteLength()];
                request[0] = 0xC2;
                request[1] = 0x01;
                request[2] = 0x9f;
                request[3] = 0x00;
                request[4] = 9;

                if (m_HidTouch.hid_set_feature(request) == false)
                {
                    return false;
                }
                System.Threading.Thread.Sleep(1);
                bool isSuccess = false;
                buffer = ControllerGetBuffer(ref isSuccess);

                // If received an empty report, return.
                if (!isSuccess || buffer.Length == 0)
                {
                    return false;
                }

                index = 0;
                // Check the received data size to prevent the memory access crash.
                if (buffer.Length < 2)
                {
                    return false;
                }

                if (buffer[index] != 9)
                {
                    if (buffer[1] == 9)
                    {
                        index += 2;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    index++;
                }

                byte numWaters;
                numWaters = buffer[index];
                index++;

                // Check numWaters to prevent the memory access (access violation) crash.
                if (numWaters > m_PalmWaters.Length)
                {
                    return false;
                }

                for (i = 0; i < m_PalmWaters.Length; i++)
                {
                    // Initialize m_PalmWaters to prevent the useless data.
                    m_PalmWaters[i].State = 0;
                    m_PalmWaters[i].ID = 0;
                }

                // Water records use the 10-byte cluster layout: ID, state, C0, R0, C1, R1.
                for (i = 0; i < numWaters; i++)
                {
                    // Check the data size to prevent the memory access (access violation) crash.
                    if (index + 10 > buffer.Length)
                        break;

                    byte water_id;
                    water_id = buffer[index];
                    m_PalmWaters[i].ID = water_id;
                    index++;
                    // Check whether ID is assigned to this result.
                    if (m_PalmWaters[i].ID == 0)
                    {
                        break;
                    }

                    byte watershed_state;
                    watershed_state = buffer[index];
                    m_PalmWaters[i].State = watershed_state;
                    index++;
                    m_PalmWaters[i].C0 = (ushort)((buffer[index + 1] << 8) + buffer[index]);
                    index += 2;
                    m_PalmWaters[i].R0 = (ushort)((buffer[index + 1] << 8) + buffer[index]);
                    index += 2;
                    m_PalmWaters[i].C1 = (ushort)((buffer[index + 1] << 8) + buffer[index]);
                    index += 2;
                    m_PalmWaters[i].R1 = (ushort)((buffer[index + 1] << 8) + buffer[index]);
                    index += 2;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets latest Device ID (firmwareID)
        /// </summary>
        public void readDeviceID()
        {
            // Reads the feature report, and if firmwareId is still 0, reads it once more. The
            // dialog asking the user to wake the device appears only when the first attempt took
            // over 2000 ms and Module1.g_showDlg is non-zero, but the retry happens either way.
            string firmwareIdStr = null;
            int tick_count = Module1.clock();
            readFeatureReport();
            if (firmwareId == 0)
            {
                // It is strange that firmware is still not read
                // even with a timeout.
                // This might happen if the device is connected in wake-up time.
                // So, display a message to user.
                if ((Module1.clock() - tick_count) > 2000 && Module1.g_showDlg != 0)
                {
                    System.Windows.Forms.MessageBox.Show(
                        "The selsatia device could be sleeping. Click OK and wake it up in touching the touch panel. Thank you.",
                        "SelsaTia GUI Message",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Information);
                }
                readFeatureReport();
            }

            // Example with 0x25151308: the string "25151308" has no FFFF prefix and digit 4 is
            // '1', so the type is "T". The version is "2.5.15", the SVN revision is 0x308 = 776,
            // and the algorithm version is 0x25, which selects protocol 2 with image polling on.
            firmwareIdStr = firmwareId.ToString("X8");
            // Set Controller type ('X' for error).
            if (firmwareIdStr.Substring(0, 4).ToUpper() == "FFFF")
            {
                // A firmware ID whose top four hex digits are FFFF gives "R" before digit 4 is
                // checked. X8 formatting already produces upper case.
                ControllerType = "R";
            }
            else if (firmwareIdStr.Substring(4, 1).ToUpper() == "1")
            {
                ControllerType = "T";
            }
            else if (firmwareIdStr.Substring(4, 1).ToUpper() == "2")
            {
                ControllerType = "S";
            }
            else if (firmwareIdStr.Substring(4, 1).ToUpper() == "3")
            {
                ControllerType = "U";
            }
            else
            {
                // "X" also covers a zero firmware ID, since "00000000" has '0' at digit 4. The
                // flash helper is then given the same type.
                ControllerType = "X";
            }

            // Set Controller type in Flash member, too.
            m_Flash.ControllerType = ControllerType;

            // Format firmware version.
            FWVersion = firmwareIdStr[0] + "." + firmwareIdStr[1] + "." + firmwareIdStr[2] + "" + firmwareIdStr[3];

            // Get SVN Siganture.
            SVNRevision = (ushort)(firmwareId & 0xFFF);

            m_AlgoVersion = (byte)(firmwareId >> 24);

            if ((m_AlgoVersion == 0x25) || (m_AlgoVersion == 0x23))
            {
                m_ProtocolVersion = 2;
                m_ImagePolling = true; // PCAP device must be on image polling, this is mandatory.
            }
            else
            {
                m_ProtocolVersion = 1;
                m_ImagePolling = false;
            }
        }

        /// <summary>
        /// Open Random Access Parameters interface (USB communication).
        /// </summary>
        public void openRandomAccessParameters()
        {
            // Creates the parameter channel only once. While m_HidParams is non-null, further
            // calls do nothing.
            if (m_HidParams != null)
                return;

            // Create HID request communication handlers.
            m_HidParams = new UsbHid.usbHidCommunication(0, 0x02, 0x08, 65, 2);
        }


        /// <summary>
        /// Close Random Access Parameters interface (USB communication).
        /// </summary>
        public void closeRandomAccessParameters()
        {
            // Stops the channel's reading thread, then detaches from the device. The handler
            // object stays assigned, so a later openRandomAccessParameters call returns without
            // creating a new one.
            if (m_HidParams != null)
            {
                // Stop Reading thread.
                m_HidParams.AbordThread();

                // Disconnect from HID device.
                m_HidParams.detachUsbDevice();
            }
        }

        /// <summary>
        /// Clears parameters.
        /// </summary>
        public void clearParameters()
        {
            // Clears the parameter set only when it holds something, and drops the random access
            // list. After this, every dll_ random access routine sees a null list.
            if (m_Parameters.isEmpty() == false)
            {
                m_Parameters.clear();
            }

            if (m_RandomAccessParameters != null && m_RandomAccessParameters.Length > 0)
            {
                m_RandomAccessParameters = null;
            }
        }

        /// <summary>
        /// Gets current image source.
        /// </summary>
        public ushort currentImgSrc
        {
            // dll_MOD_SetImageSrc updates this only when its Updated argument is true.
            get
            {
                return m_currentImgSrc;
            }

            set
            {
                m_currentImgSrc = value;
            }
        }

        /// <summary>
        /// Gets Maximum allowed number of touches.
        /// </summary>
        public byte nTouchesMax
        {
            // Changing this value resizes neither m_TouchesContainer nor the dll_ containers.
            // ControllerGetTouches uses it both as its clearing limit and as its ID bound.
            get
            {
                return m_nTouchesMax;
            }
            set
            {
                m_nTouchesMax = value;
            }
        }

        /// <summary>
        /// Gets serial number.
        /// </summary>
        public uint serialNo
        {
            get
            {
                return m_serialNo;
            }

            set
            {
                m_serialNo = value;
            }
        }

        /// <summary>
        /// Gets hardware ID.
        /// </summary>
        public uint hardwareId
        {
            get
            {
                return m_hardwareId;
            }
            set
            {
                m_hardwareId = value;
            }
        }

        /// <summary>
        /// Gets firmware ID.
        /// </summary>
        public uint firmwareId
        {
            // The setter only stores the value. The controller type, version and protocol are not
            // re-derived until dll_SetControllerType or readDeviceID runs.
            get
            {
                return m_firmwareId;
            }
            set
            {
                m_firmwareId = value;
            }
        }

        /// <summary>
        /// Gets Selsatia controller type.
        /// </summary>
        public string ControllerType
        {
            // Almost every routine here reads this value. Setting it by hand does not update
            // m_Flash.ControllerType, which the decoding routines keep in step.
            get
            {
                return m_ControllerType;
            }
            set
            {
                m_ControllerType = value;
            }
        }

        /// <summary>
        /// Gets controller firmware version code.
        /// </summary>
        public string FWVersion
        {
            get
            {
                return m_FWVersion;
            }
            set
            {
                m_FWVersion = value;
            }
        }

        /// <summary>
        /// Gets controller firmware SVN number.
        /// </summary>
        public ushort SVNRevision
        {
            // The palm report routines compare it with 776 to choose their timing and whether
            // water reports are allowed.
            get
            {
                return m_SVNRevision;
            }
            set
            {
                m_SVNRevision = value;
            }
        }

        /// <summary>
        /// Gets controller algorithm SVN number.
        /// </summary>
        public ushort SVNAlgoRevision
        {
            get
            {
                return m_SVNAlgoRevision;
            }

            set
            {
                m_SVNAlgoRevision = value;
            }
        }

        /// <summary>
        /// Gets Algo Revision Number
        /// </summary>
        public byte AlgoVersion
        {
            get
            {
                return m_AlgoVersion;
            }

            set
            {
                m_AlgoVersion = value;
            }
        }

        /// <summary>
        /// Gets Protocol Version
        /// </summary>
        public byte ProtocolVersion
        {
            // Setting this switches the command codes used by every MOD routine and the debug
            // interface routines.
            get
            {
                return m_ProtocolVersion;
            }

            set
            {
                m_ProtocolVersion = value;
            }
        }

        /// <summary>
        /// Gets hardware signature.
        /// </summary>
        public byte[] hwSignature
        {
            get
            {
                return m_hwSignature;
            }

            set
            {
                m_hwSignature = value;
            }
        }

        /// <summary>
        /// Gets FW More Info
        /// </summary>
        public string FW_MoreInfo
        {
            get
            {
                return m_FW_MoreInfo;
            }

            set
            {
                m_FW_MoreInfo = value;
            }
        }

        /// <summary>
        /// Gets Number of touches per report.
        /// </summary>
        public byte NTouchPerReport
        {
            // The value is stored as a uint, but the getter truncates it to a byte, so 300 reads
            // back as 44.
            get
            {
                return (byte)m_NTouchPerReport;
            }

            set
            {
                m_NTouchPerReport = value;
            }
        }

        /// <summary>
        /// Gets Frame width.
        /// </summary>
        public ushort FrameWidth
        {
            // ControllerGetZ uses it as the row stride, so it must match the layout of m_Image.
            get
            {
                return m_FrameWidth;
            }
            set
            {
                m_FrameWidth = value;
            }
        }

        /// <summary>
        /// Gets Frame height.
        /// </summary>
        public ushort FrameHeight
        {
            get
            {
                return m_FrameHeight;
            }
            set
            {
                m_FrameHeight = value;
            }
        }

        /// <summary>
        /// Gets First column scanning
        /// </summary>
        public ushort FirstCS
        {
            get
            {
                return m_FirstCS;
            }
            set
            {
                m_FirstCS = value;
            }
        }

        /// <summary>
        /// Gets First column driving
        /// </summary>
        public ushort FirstCD
        {
            get
            {
                return m_FirstCD;
            }
            set
            {
                m_FirstCD = value;
            }
        }

        /// <summary>
        /// Gets Last column scanning
        /// </summary>
        public ushort LastCS
        {
            get
            {
                return m_LastCS;
            }
            set
            {
                m_LastCS = value;
            }
        }

        /// <summary>
        /// Gets Last column driving
        /// </summary>
        public ushort LastCD
        {
            get
            {
                return m_LastCD;
            }
            set
            {
                m_LastCD = value;
            }
        }

        /// <summary>
        /// Gets USB DBG Configuration
        /// </summary>
        public ushort USB_DBG_CFG
        {
            get
            {
                return m_USB_DBG_CFG;
            }
            set
            {
                m_USB_DBG_CFG = value;
            }
        }

        /// <summary>
        /// Gets X position of ChA.
        /// </summary>
        public ushort chA_X
        {
            get
            {
                return m_chA_X;
            }
            set
            {
                m_chA_X = value;
            }
        }

        /// <summary>
        /// Gets Y position of ChA.
        /// </summary>
        public ushort chA_Y
        {
            get
            {
                return m_chA_Y;
            }
            set
            {
                m_chA_Y = value;
            }
        }

        /// <summary>
        /// Gets chA enable flag.
        /// Set it to true to watch Channel A.
        /// </summary>
        public bool chA_en
        {
            get
            {
                return m_chA_en;
            }
            set
            {
                m_chA_en = value;
            }
        }


        /// <summary>
        /// Gets X position of ChB.
        /// </summary>
        public ushort chB_X
        {
            get
            {
                return m_chB_X;
            }
            set
            {
                m_chB_X = value;
            }
        }

        /// <summary>
        /// Gets Y position of ChB.
        /// </summary>
        public ushort chB_Y
        {
            get
            {
                return m_chB_Y;
            }
            set
            {
                m_chB_Y = value;
            }
        }

        /// <summary>
        /// Gets chB enable flag.
        /// Set it to true to watch Channel B.
        /// </summary>
        public bool chB_en
        {
            get
            {
                return m_chB_en;
            }
            set
            {
                m_chB_en = value;
            }
        }


        /// <summary>
        /// Gets X position of ChC.
        /// </summary>
        public ushort chC_X
        {
            get
            {
                return m_chC_X;
            }
            set
            {
                m_chC_X = value;
            }
        }

        /// <summary>
        /// Gets Y position of ChC.
        /// </summary>
        public ushort chC_Y
        {
            get
            {
                return m_chC_Y;
            }
            set
            {
                m_chC_Y = value;
            }
        }

        /// <summary>
        /// Gets chC enable flag.
        /// Set it to true to watch Channel C.
        /// </summary>
        public bool chC_en
        {
            get
            {
                return m_chC_en;
            }
            set
            {
                m_chC_en = value;
            }
        }


        /// <summary>
        /// Gets X position of ChD.
        /// </summary>
        public ushort chD_X
        {
            get
            {
                return m_chD_X;
            }
            set
            {
                m_chD_X = value;
            }
        }

        /// <summary>
        /// Gets Y position of ChD.
        /// </summary>
        public ushort chD_Y
        {
            get
            {
                return m_chD_Y;
            }
            set
            {
                m_chD_Y = value;
            }
        }

        /// <summary>
        /// Gets chD enable flag.
        /// Set it to true to watch Channel D.
        /// </summary>
        public bool chD_en
        {
            get
            {
                return m_chD_en;
            }
            set
            {
                m_chD_en = value;
            }
        }

        /// <summary>
        /// Gets Scope_1stSampleIdx.
        /// </summary>
        public ushort Scope1stSampleIdx
        {
            get
            {
                return m_Scope1stSampleIdx;
            }
        }

        /// <summary>
        /// Gets Scope_SampleNb.
        /// </summary>
        public ushort ScopeSampleNb
        {
            get
            {
                return m_ScopeSampleNb;
            }
        }

        /// <summary>
        /// Gets Scope Data of ChA.
        /// </summary>
        public ushort[] ChA_Samples
        {
            // Returns the live array, so callers can change the stored samples. It is null after
            // Dispose.
            get
            {
                return m_ChA_Samples;
            }
        }

        /// <summary>
        /// Gets Scope Data of ChB.
        /// </summary>
        public ushort[] ChB_Samples
        {
            get
            {
                return m_ChB_Samples;
            }
        }

        /// <summary>
        /// Gets Scope Data of ChC.
        /// </summary>
        public ushort[] ChC_Samples
        {
            get
            {
                return m_ChC_Samples;
            }
        }

        /// <summary>
        /// Gets Scope Data of ChD.
        /// </summary>
        public ushort[] ChD_Samples
        {
            get
            {
                return m_ChD_Samples;
            }
        }

        /// <summary>
        /// Gets regulars parameters.
        /// </summary>
        public RandomAccessParameter[] RandomAccessParameters
        {
            // Assigning null here makes every dll_ random access routine report failure or an
            // empty result.
            get { return m_RandomAccessParameters; }
            set { m_RandomAccessParameters = value; }
        }

        /// <summary>
        /// Gets or sets the Debug Interface Open flag (RW).
        /// </summary>
        public bool DebugInterfaceOpen
        {
            // Shares its field with dll_m_DebugInterfaceOpen. Setting it sends no command to the
            // device.
            get { return m_DebugInterfaceOpen; }
            set { m_DebugInterfaceOpen = value; }
        }

        /// <summary>
        /// Gets or sets the Image Polling flag (RW).
        /// </summary>
        public bool ImagePolling
        {
            // Overwritten whenever the controller type is decoded.
            get { return m_ImagePolling; }
            set { m_ImagePolling = value; }
        }

        /// <summary>
        /// Gets or sets the device BOOT ready status flag (RW).
        /// </summary>
        public bool DeviceBootReady
        {
            get { return m_DeviceBootReady; }
            set { m_DeviceBootReady = value; }
        }

        /// <summary>
        /// Gets or sets the Reboot device flag (RW).
        /// </summary>
        public int RebootDevice
        {
            get { return m_RebootDevice; }
            set { m_RebootDevice = value; }
        }

        /// <summary>
        /// Gets or sets the Board type version (RW).
        /// </summary>
        public string BoardType
        {
            get { return m_BoardType; }
            set { m_BoardType = value; }
        }

        /// <summary>
        /// Builds a label from the firmware ID: the type letter from hex digit 4, the version from
        /// the first four digits, and the SVN revision in decimal. For example, 0x25151308 gives
        /// "T2.5.15 (r776)". An ID of 0 gives an empty string. There is no "R" case, so an
        /// FFFF-prefixed ID is labelled by its digit 4.
        /// </summary>
        public string get_fwIdString()
        {
            string currentVersion = "";
            string value = null;

            // Hex rep. check ETP or TP.
            if (firmwareId == 0)
            {
                return "";
            }

            value = firmwareId.ToString("X8");

            if (value[4] == '1')
            {
                currentVersion = "T";
            }
            else if (value[4] == '2')
            {
                currentVersion = "S";
            }
            else if (value[4] == '3')
            {
                currentVersion = "U";
            }
            else
            {
                currentVersion = "X";
            }

            currentVersion += value[0];
            currentVersion += "." + value[1];
            currentVersion += "." + value[2];
            currentVersion += "" + value[3];
            currentVersion += " (r" + (firmwareId & 0xFFF).ToString() + ")";

            return currentVersion;
        }

        /// <summary>
        /// Kills the file updating thread.
        /// </summary>
        public void closeThread()
        {
            // Stops the custom channel's streaming thread, and openThread restarts it with
            // enableStreaming. Both do nothing when the channel is null.
            if (m_HidCustom != null)
            {
                m_HidCustom.AbordThread();
            }
        }

        public void openThread()
        {
            if (m_HidCustom != null)
            {
                m_HidCustom.enableStreaming();
            }
        }

        /* This is a wrapper for selsatia dll. */
        /// <summary>
        /// Gets or sets Touches (RW).
        /// </summary>
        public TouchesContainer dll_m_Touches
        {
            // The setters replace the container objects. DestroySelsatiaDevice disposes whichever
            // containers are assigned at that time.
            get { return m_Touches; }
            set { m_Touches = value; }
        }

        /// <summary>
        /// Gets or sets previous Touches (RW).
        /// </summary>
        public TouchesContainer dll_m_prevTouches
        {
            get { return m_prevTouches; }
            set { m_prevTouches = value; }
        }

        /// <summary>
        /// Gets or sets the latest Image (RW).
        /// </summary>
        public ushort[] dll_m_Image
        {
            // Exposes the image array itself, not a copy, so writes by the caller change what
            // ControllerGetZ and ControllerGetImg return.
            get { return m_Image; }
            set { m_Image = value; }
        }

        /// <summary>
        /// Gets or sets the serial number (RW).
        /// </summary>
        public uint dll_m_serialNo
        {
            get { return m_serialNo; }
            set { m_serialNo = value; }
        }

        /// <summary>
        /// Gets or sets the hardware ID (RW).
        /// </summary>
        public uint dll_m_hardwareId
        {
            get { return m_hardwareId; }
            set { m_hardwareId = value; }
        }

        /// <summary>
        /// Gets or sets the firmware ID (RW).
        /// </summary>
        public uint dll_m_firmwareId
        {
            // Same field as firmwareId. Assigning it leaves the controller type unchanged until
            // dll_SetControllerType runs.
            get { return m_firmwareId; }
            set { m_firmwareId = value; }
        }

        /// <summary>
        /// Gets or sets the Debug Interface Open flag (RW).
        /// </summary>
        public bool dll_m_DebugInterfaceOpen
        {
            get { return m_DebugInterfaceOpen; }
            set { m_DebugInterfaceOpen = value; }
        }

        /// <summary>
        /// Gets or sets the device BOOT ready status flag (RW).
        /// </summary>
        public bool dll_m_DeviceBootReady
        {
            get { return m_DeviceBootReady; }
            set { m_DeviceBootReady = value; }
        }

        /// <summary>
        /// Gets or sets the Reboot device flag (RW).
        /// </summary>
        public int dll_m_RebootDevice
        {
            get { return m_RebootDevice; }
            set { m_RebootDevice = value; }
        }

        /// <summary>
        /// Gets Number of touch-points detected.
        /// </summary>
        public int dll_GetTouchTotal(int mode)
        {
            // Mode 0 selects the current set, and any other value the previous set. A null
            // container gives 0.
            if (mode == 0)
            {
                if (m_Touches != null)
                {
                    return m_Touches.nTotal;
                }
            }
            else
            {
                if (m_prevTouches != null)
                {
                    return m_prevTouches.nTotal;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets Maximum allowed number of touches.
        /// </summary>
        public int dll_GetTouchMax(int mode)
        {
            if (mode == 0)
            {
                if (m_Touches != null)
                {
                    return m_Touches.nMax;
                }
            }
            else
            {
                if (m_prevTouches != null)
                {
                    return m_prevTouches.nMax;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets Touch List " touch point X".
        /// </summary>
        public float dll_GetTouch_PtX(int mode, int index)
        {
            // Valid indices run from 0 to nMax - 1 of the chosen set, so with nMax 10, index 10
            // returns 0.0f. When the container is null, nMax reads as 0 and every index is
            // rejected.
            if (index < 0 || index > dll_GetTouchMax(mode) - 1)
            {
                return 0.0f;
            }

            if (mode == 0)
            {
                if (m_Touches != null)
                {
                    return m_Touches.touches[index].x;
                }
            }
            else
            {
                if (m_prevTouches != null)
                {
                    return m_prevTouches.touches[index].x;
                }
            }

            return 0.0f;
        }

        /// <summary>
        /// Gets Touch List "touch point Y".
        /// </summary>
        public float dll_GetTouch_PtY(int mode, int index)
        {
            if (index < 0 || index > dll_GetTouchMax(mode) - 1)
            {
                return 0.0f;
            }

            if (mode == 0)
            {
                if (m_Touches != null)
                {
                    return m_Touches.touches[index].y;
                }
            }
            else
            {
                if (m_prevTouches != null)
                {
                    return m_prevTouches.touches[index].y;
                }
            }

            return 0.0f;
        }

        /// <summary>
        /// Gets Touch List "ID".
        /// </summary>
        public int dll_GetTouch_PtID(int mode, int index)
        {
            // An empty slot also holds ID 0, so a caller cannot tell a rejected index from an
            // empty slot.
            if (index < 0 || index > dll_GetTouchMax(mode) - 1)
            {
                return 0;
            }

            if (mode == 0)
            {
                if (m_Touches != null)
                {
                    return m_Touches.touches[index].ID;
                }
            }
            else
            {
                if (m_prevTouches != null)
                {
                    return m_prevTouches.touches[index].ID;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets Touch List touch "point td tipsw".
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public bool dll_GetTouch_PtTipsw(int mode, int index)
        {
            // An out-of-range index reports false, the same value as a record whose tip switch is
            // off.
            if (index < 0 || index > dll_GetTouchMax(mode) - 1)
            {
                return false;
            }

            if (mode == 0)
            {
                if (m_Touches != null)
                {
                    return m_Touches.touches[index].tipsw;
                }
            }
            else
            {
                if (m_prevTouches != null)
                {
                    return m_prevTouches.touches[index].tipsw;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets Touch List "touch point td"
        /// </summary>
        public int dll_GetTouch_PtTStamp(int mode, int index)
        {
            // t is the time stamp written by the touch decoder. It is 0 for empty slots and for
            // rejected indices.
            if (index < 0 || index > dll_GetTouchMax(mode) - 1)
            {
                return 0;
            }

            if (mode == 0)
            {
                if (m_Touches != null)
                {
                    return m_Touches.touches[index].t;
                }
            }
            else
            {
                if (m_prevTouches != null)
                {
                    return m_prevTouches.touches[index].t;
                }
            }

            return 0;
        }

        /// <summary>
        /// Assigns CurrentRead_Touch to PreviousRead_Touch.
        /// NOTICE! This function bacically assign m_Touches to m_prevTouches
        ///         but it'll search corresponding point in m_Touches to m_prevTouches
        ///         by using touchpoint ID.
        ///         m_Touches and m_prevTouches must be allocated before using this function.
        /// </summary>
        public void dll_GetTouch_Assign()
        {
            // Does nothing unless both containers exist.
            if (m_Touches != null && m_prevTouches != null)
            {
                m_prevTouches.Assign_By_ID(m_Touches);
            }
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public bool dll_readRandomAccessParameter()
        {
            // Reads every parameter in list order and stops at the first failure, returning false.
            // Parameters read before that keep their new values. A null list returns false, and an
            // empty list returns true.
            int i;

            RandomAccessParameter parameter = null;

            if (RandomAccessParameters != null)
            {
                for (i = 0; i < RandomAccessParameters.Length; ++i)
                {
                    parameter = RandomAccessParameters[i];
                    if (readRandomAccessParameter(parameter) == false)
                    {
                        return false;
                    }

                    RandomAccessParameters[i].Value = parameter.Value;
                }

                return true;
            }

            return false;
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public bool dll_writeRandomAccessParameter()
        {
            // Writes in list order and stops at the first failure. Writes made before it stay on
            // the device.
            int i;

            RandomAccessParameter parameter = null;

            if (RandomAccessParameters != null)
            {
                for (i = 0; i < RandomAccessParameters.Length; ++i)
                {
                    parameter = RandomAccessParameters[i];
                    if (writeRandomAccessParameter(parameter) == false)
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        public string dll_getRandomAccess_Name(int index)
        {
            // Returns the name at the given index, or an empty string for a null list or an index
            // out of range.
            int i;
            string val = null;
            val = "";

            if (RandomAccessParameters != null)
            {
                for (i = 0; i < RandomAccessParameters.Length; ++i)
                {
                    if (i == index)
                    {
                        val = RandomAccessParameters[i].Name;
                        break;
                    }
                }
            }

            return val;
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public unsafe bool dll_setRandomAccess_snValue(int index, SByte* value)
        {
            // Accepts the value only when the index names the parameter called exactly "Serial
            // Number", compared case-sensitively. The C string is converted with the
            // string(sbyte*) constructor, and nothing is written to the device here.
            int i;

            if (RandomAccessParameters != null)
            {
                for (i = 0; i < RandomAccessParameters.Length; ++i)
                {
                    if (i == index && String.Compare(RandomAccessParameters[i].Name, "Serial Number", false) == 0)
                    {
                        RandomAccessParameters[i].Value = new string(value);

                        return true;
                    }
                }
            }

            return false;
        }

        public int dll_getRandomAccessCount()
        {
            if (RandomAccessParameters != null)
            {
                return RandomAccessParameters.Length;
            }

            return 0;
        }

        /// <summary>
        /// An empty but non-null list still reports true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public bool dll_isRandomAccessParameters()
        {
            if (RandomAccessParameters != null)
            {
                return true;
            }
            return false;
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public bool dll_getRandomAccess_UpToDate(int index)
        {
            // Reads the parameter from the device before reporting UpToDate, so a failed read
            // returns false whatever the stored flag holds.
            int i;

            RandomAccessParameter parameter = null;

            if (RandomAccessParameters != null)
            {
                for (i = 0; i < RandomAccessParameters.Length; ++i)
                {
                    if (i == index)
                    {
                        parameter = RandomAccessParameters[i];
                        if (readRandomAccessParameter(parameter) == false)
                        {
                            return false;
                        }

                        return parameter.UpToDate;
                    }
                }
            }

            return false;
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public bool dll_setRandomAccess_UpToDate(int index, [MarshalAs(UnmanagedType.I1)] bool value)
        {
            // Sets UpToDate on the parameter, then writes it. The flag stays changed in memory
            // even if the write fails.
            int i;

            RandomAccessParameter parameter = null;

            if (RandomAccessParameters != null)
            {
                for (i = 0; i < RandomAccessParameters.Length; ++i)
                {
                    if (i == index)
                    {
                        parameter = RandomAccessParameters[i];
                        parameter.UpToDate = value;
                        if (writeRandomAccessParameter(parameter) == false)
                        {
                            return false;
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        public unsafe string dll_getRandomAccess_strValue(SByte* name)
        {
            // Finds the first parameter whose name matches exactly, reads it from the device and
            // returns its value. A failed read or no match gives an empty string.
            int i;

            RandomAccessParameter parameter = null;
            string val = null;
            string s_name = null;
            val = "";
            if (RandomAccessParameters != null)
            {
                s_name = new string(name);
                for (i = 0; i < RandomAccessParameters.Length; ++i)
                {
                    parameter = RandomAccessParameters[i];
                    if (String.Compare(parameter.Name, s_name, false) == 0)
                    {
                        if (readRandomAccessParameter(parameter) == true)
                        {
                            val = parameter.Value;
                        }
                        break;
                    }
                }
            }

            return val;
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public unsafe bool dll_setRandomAccess_strValue(SByte* name, String value)
        {
            int i;

            // The first exact name match gets the new value and is written at once, and the write
            // result is returned. With no match, or a null list, nothing is written.
            RandomAccessParameter parameter = null;
            string s_name = null;
            s_name = new string(name);
            if (RandomAccessParameters != null)
            {
                for (i = 0; i < RandomAccessParameters.Length; ++i)
                {
                    parameter = RandomAccessParameters[i];
                    if (String.Compare(parameter.Name, s_name, false) == 0)
                    {
                        parameter.Value = value;
                        bool retval = writeRandomAccessParameter(parameter);
                        return retval;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Public interface to the flash operation (erase all/complete)
        /// </summary>
        public int dll_PFlashOperation(int p_Operation)
        {
            // Maps the integer to one of three operations. Any value other than ERASE_ALL_CP03 or
            // ERASE_COMPLETE becomes COMPLETE.
            flash.SetupConfigOpCode p_OperationTemp;
            if (p_Operation == (int)flash.SetupConfigOpCode.ERASE_ALL_CP03)
            {
                p_OperationTemp = flash.SetupConfigOpCode.ERASE_ALL_CP03;
            }
            else if (p_Operation == (int)flash.SetupConfigOpCode.ERASE_COMPLETE)
            {
                p_OperationTemp = flash.SetupConfigOpCode.ERASE_COMPLETE;
            }
            else
            {
                p_OperationTemp = flash.SetupConfigOpCode.COMPLETE;
            }

            int retval = PFlashOperation(p_OperationTemp);
            return retval;
        }

        /// <summary>
        /// Performs flash erase.
        /// </summary>
        public int dll_EraseFlash()
        {
            // Passes both channels and the current controller type to the flash helper and returns
            // its status.
            int retval = m_Flash.EraseFlash(m_HidCustom, m_HidTouch, ControllerType);
            return retval;
        }

        /// <summary>
        /// Performs flash write.
        /// Write exactly the sections listed in 'Sections Setup' tab,
        /// no more, no less.
        /// </summary>
        public int dll_WriteFlash()
        {
            int retval = 0;

            // The last argument to WriteFlash is true only for firmware IDs below 0x13200000, the
            // same threshold at which SetupFileSection checks every section.
            if (firmwareId < 0x13200000)
            {
                retval = m_Flash.WriteFlash(m_HidCustom, m_HidTouch, ControllerType, true);
            }
            else
            {
                retval = m_Flash.WriteFlash(m_HidCustom, m_HidTouch, ControllerType, false);
            }
            return retval;
        }

        /// <summary>
        /// Sends request for V2.3 Flash Checksum
        /// </summary>
        public unsafe int dll_ChecksumFlashRequest(uint firmwareLength, uint* pChecksum)
        {
            // The fifth argument to the helper is fixed at 0.
            int retval = m_Flash.ChecksumFlashRequest(firmwareLength, pChecksum, m_HidCustom, m_HidTouch, 0, ControllerType);
            return retval;
        }

        /// <summary>
        /// Repeats readDeviceID's decoding from the current m_firmwareId without reading the
        /// device, and writes the fields directly instead of going through the properties. Use it
        /// to refresh the derived state after firmwareId is assigned. The two copies of this logic
        /// must stay in step.
        /// </summary>
        public void dll_SetControllerType()
        {
            string firmwareIdStr = null;
            // Format ID number into 8 digit hex string.
            firmwareIdStr = m_firmwareId.ToString("X8");

            // Set Controller type.
            if (firmwareIdStr.Substring(0, 4).ToUpper() == "FFFF")
            {
                m_ControllerType = "R";
            }
            else if (firmwareIdStr.Substring(4, 1).ToUpper() == "1")
            {
                m_ControllerType = "T";
            }
            else if (firmwareIdStr.Substring(4, 1).ToUpper() == "2")
            {
                m_ControllerType = "S";
            }
            else if (firmwareIdStr.Substring(4, 1).ToUpper() == "3")
            {
                m_ControllerType = "U";
            }
            else
            {
                // Error, no device.
                m_ControllerType = "X";
            }

            m_Flash.ControllerType = m_ControllerType;



            // Format firmware version.
            m_FWVersion = firmwareIdStr[0] + "." + firmwareIdStr[1] + "." + firmwareIdStr[2] + "" + firmwareIdStr[3];


            // Get SVN Siganture.
            m_SVNRevision = (ushort)(m_firmwareId & 0xFFF);

            m_AlgoVersion = (byte)(firmwareId >> 24);

            if ((m_AlgoVersion == 0x25) || (m_AlgoVersion == 0x23))
            {
                m_ProtocolVersion = 2;
                m_ImagePolling = true; // PCAP device must be on image polling, this is mandatory.
            }
            else
            {
                m_ProtocolVersion = 1;
                m_ImagePolling = false;
            }
        }
        ////////////////////
        // MOD ROUTINES   //
        ////////////////////

        /// <summary>
        /// Enable more complex access to flash (see below).
        /// Depends on your controller type that calls undelying mod.
        /// </summary>
        public int dll_MOD_EnableFlash()
        {
            // T and R controllers get command 0x06 with value 1, U controllers 0xA6 with value 1,
            // and slave controllers the flash helper's unlock call. Other types return -1 but
            // still go through the wait below.
            int retval = -1;

            if ((ControllerType == "T") || (ControllerType == "R"))
            {
                // Set 'Flash Test' mod register to enable flash testing.
                ControllerSendCommand(m_HidTouch, 0x06, 1);
                retval = 0;
            }
            else if (ControllerType == "S")
            {
                // Send the command "UNLOCK_FLASH" to slave device.
                retval = m_Flash.UnlockFlash(m_HidTouch);
            }
            else if (ControllerType == "U")
            {
                ControllerSendCommand(m_HidTouch, 0xA6, 1);
                retval = 0;
            }
            else
            {
                retval = -1;
            }

            // When IsInFlashMode returns -1, the routine makes a fixed wait of two 100 ms sleeps
            // with message pumping. Otherwise it polls every 40 ms until IsInFlashMode reports a
            // non-zero value.
            if (IsInFlashMode() == -1)
            {
                Module1.Sleep(100);
                System.Windows.Forms.Application.DoEvents();
                Module1.Sleep(100);
                System.Windows.Forms.Application.DoEvents();
            }
            else
            {
                // Wait for a change in the reg to occur.
                while (IsInFlashMode() == 0)
                {
                    Module1.Sleep(40);
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            return retval;
        }

        /// <summary>
        /// Disable more complex access to flash (see below).
        /// </summary>
        public int dll_MOD_DisableFlash()
        {
            // Mirror of dll_MOD_EnableFlash, sending value 0 or the helper's lock call. The wait
            // here polls until IsInFlashMode returns 0.
            int retval = -1;

            if ((ControllerType == "T") || (ControllerType == "R"))
            {
                // Clear 'Flash Test' mod register to disable flash testing.
                ControllerSendCommand(m_HidTouch, 0x06, 0);
                retval = 0;
            }
            else if (ControllerType == "S")
            {
                // Send the command "LOCK_FLASH" to slave device.
                retval = m_Flash.LockFlash(m_HidTouch);
            }
            else if (ControllerType == "U")
            {
                ControllerSendCommand(m_HidTouch, 0xA6, 0);
                retval = 0;
            }
            else
            {
                retval = -1;
            }

            if (IsInFlashMode() == -1)
            {
                Module1.Sleep(100);
                System.Windows.Forms.Application.DoEvents();
                Module1.Sleep(100);
                System.Windows.Forms.Application.DoEvents();
            }
            else
            {
                // Wait for a change in the reg to occur.
                while (IsInFlashMode() != 0)
                {
                    Module1.Sleep(40);
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            return retval;
        }

        /// <summary>
        /// Enable touch reports.
        /// </summary>
        public int dll_MOD_EnableTouch()
        {
            // Protocol 1 sends 0x00 with 0xFF, and protocol 2 sends 0xA0 with 0x01. Both then wait
            // 100 ms. Protocol 0 returns -1 without sending anything.
            int retval = -1;

            if (ProtocolVersion == 1)
            {
                // Set 'Start Report' mod register to start receiving touch report.
                ControllerSendCommand(m_HidTouch, 0x00, 0xff);
                Module1.Sleep(100);
                retval = 0;
            }
            else if (ProtocolVersion == 2)
            {
                // Set 'Start Report' mod register to start receiving touch report.
                ControllerSendCommand(m_HidTouch, 0xA0, 0x01);
                Module1.Sleep(100);
                retval = 0;
            }
            else
            {
                retval = -1;
            }
            return retval;
        }

        /// <summary>
        /// Disable touch reports.
        /// </summary>
        public int dll_MOD_DisableTouch()
        {
            // The disable codes, 0x01 and 0xA1, are one above the enable codes.
            int retval = -1;

            if (ProtocolVersion == 1)
            {
                // Clear 'Start Report' mod register to stop receiving touch report.
                ControllerSendCommand(m_HidTouch, 0x01, 0xff);
                Module1.Sleep(100);
                retval = 0;
            }
            else if (ProtocolVersion == 2)
            {
                // Clear 'Start Report' mod register to stop receiving touch report.
                ControllerSendCommand(m_HidTouch, 0xA1, 0x01);
                Module1.Sleep(100);
                retval = 0;
            }
            else
            {
                retval = -1;
            }
            return retval;
        }

        /// <summary>
        /// Starts reports' streaming.
        /// </summary>
        public int dll_MOD_EnableReport()
        {
            // Sends the same codes as the debug interface start (0x05 or 0xA5 with 1), but without
            // the handshake and without updating DebugInterfaceOpen.
            int retval = -1;
            if (ProtocolVersion == 1)
            {
                // Set 'Custom Report' mod register to
                // enable streaming.
                ControllerSendCommand(m_HidTouch, 0x05, 0x01);
                Module1.Sleep(100);
                retval = 0;
            }
            else if (ProtocolVersion == 2)
            {
                // Set 'Custom Report' mod register to
                // enable streaming.
                ControllerSendCommand(m_HidTouch, 0xA5, 0x01);
                Module1.Sleep(100);
                retval = 0;
            }
            else
            {
                retval = -1;
            }
            return retval;
        }

        /// <summary>
        /// Set Image Source.
        /// </summary>
        public int dll_MOD_SetImageSrc(int Index, [MarshalAs(UnmanagedType.I1)] bool Updated)
        {
            // Only T and U controllers accept an image source. The index is sent as a byte, so 260
            // goes out as 4 while currentImgSrc records 260. Protocol 1 uses 0x10 and a 150 ms
            // wait. Protocol 2 sends 0xAA, then 0x9F with 0x04, and waits 20 ms.
            int retval = -1;
            if ((ControllerType == "T") || (ControllerType == "U"))
            {
                if (ProtocolVersion == 1)
                {
                    if (Updated == true)
                        currentImgSrc = (ushort)Index;
                    ControllerSendCommand(m_HidTouch, 0x10, (byte)Index);
                    Module1.Sleep(150);
                    retval = 0;
                }
                else if (ProtocolVersion == 2)
                {
                    if (Updated == true)
                        currentImgSrc = (ushort)Index;
                    ControllerSendCommand(m_HidTouch, 0xAA, (byte)Index);
                    ControllerSendCommand(m_HidTouch, 0x9f, 0x04);
                    Module1.Sleep(20);
                    retval = 0;
                }
            }
            else if (ControllerType == "S")
            {
                retval = -1;
            }
            else
            {
                retval = -1;
            }
            return retval;
        }

        public int dll_MOD_SoftReset()
        {
            // Sends 0x09 or 0xA9 with the fixed value 0x15EA and returns without waiting.
            int retval = -1;

            if (ProtocolVersion == 1)
            {
                // Set 'CPU Reset' mod register to do software reset.
                ControllerSendCommand(m_HidTouch, 0x09, 0x15ea);
                retval = 0;
            }
            else if (ProtocolVersion == 2)
            {
                // Set 'CPU Reset' mod register to do software reset.
                ControllerSendCommand(m_HidTouch, 0xA9, 0x15ea);
                retval = 0;
            }
            else
            {
                retval = -1;
            }
            return retval;
        }

        public int dll_MOD_RestartDevice()
        {
            // Sends 0x02 or 0xA2 with 0xFF, followed by a 100 ms wait.
            int retval = -1;

            if (ProtocolVersion == 1)
            {
                // Set 'Dsp Restart' mod register to restart the device.
                ControllerSendCommand(m_HidTouch, 0x02, 0xff);
                Module1.Sleep(100);
                retval = 0;
            }
            else if (ProtocolVersion == 2)
            {
                // Set 'Dsp Restart' mod register to restart the device.
                ControllerSendCommand(m_HidTouch, 0xA2, 0xff);
                Module1.Sleep(100);
                retval = 0;
            }
            else
            {
                retval = -1;
            }
            return retval;
        }
        ////////////////////
        // convert value   //
        ////////////////////
        public void dll_MOD_SetUInt32(int Index, uint Value)
        {
            // Stores the value as an 8-digit hex string, so 255 becomes "0x000000FF". Index is
            // cast to ushort before it indexes the headed parameter list.
            m_HeadedParameters.m_Parameters[(ushort)Index].Value = "0x" + Value.ToString("X8");
        }

        public void dll_MOD_SetUInt16(int Index, uint Value)
        {
            // X4 sets a minimum of four digits: 255 becomes "0x00FF", while 0x12345 keeps all five
            // digits.
            m_HeadedParameters.m_Parameters[(ushort)Index].Value = "0x" + Value.ToString("X4");
        }

        public void dll_MOD_SetInt16(int Index, int Value)
        {
            // The value is truncated to 16 bits before formatting, so 40000 becomes -25536.
            m_HeadedParameters.m_Parameters[(ushort)Index].Value = ((short)Value).ToString();
        }

        public int dll_CheckModel()
        {
            // Returns 5 when the touch channel is attached but the type is "X", 1 when CheckDevice
            // fails, and 0 otherwise.
            if (ControllerType == "X" && m_HidTouch.isDeviceAttached())
            {
                return 5;
            }
            else if (!CheckDevice())
            {
                return 1;
            }

            return 0;
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public bool CheckDevice()
        {
            // T and R controllers need both channels attached, and S and U controllers only the
            // touch channel. Any other type, null included, is reported as absent.
            if ((ControllerType == "T") || (ControllerType == "R"))
            {
                if ((m_HidCustom.isDeviceAttached() == true) && (m_HidTouch.isDeviceAttached() == true))
                {
                    return true;
                }
            }
            else if ((ControllerType == "S") || (ControllerType == "U"))
            {
                if (m_HidTouch.isDeviceAttached() == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Marks flash sections for programming by setting Checked. It never clears a mark, so
        /// earlier selections survive.
        /// </summary>
        public void SetupFileSection()
        {
            ushort i;
            ushort n = 0;

            /* The default firmware doesn't have section configuration, so Erase all the
                 * CP03 sections and PFlash before downloading anything to the device.
                 */
            if (firmwareId < 0x13200000)
            {
                // For firmware IDs below 0x13200000, every section is checked.
                for (i = 0; i < m_Flash.m_Sections.Length; i += 1)
                {
                    m_Flash.m_Sections[i].Checked = true;
                    n += 1;
                }
            }

            bool peArrayExist = false;
            // If any section has the Section_PE_Array type, the second loop checks every section.
            // Otherwise it adds only the pfv_config sections.
            for (i = 0; i < m_Flash.m_Sections.Length; i += 1)
            {
                if (m_Flash.m_Sections[i].Type == (ushort)flash.SecTypes.Section_PE_Array)
                {
                    peArrayExist = true;
                }
            }
            for (i = 0; i < m_Flash.m_Sections.Length; i += 1)
            {
                if ((m_Flash.m_Sections[i].Type == (ushort)flash.SecTypes.pfv_config) || peArrayExist == true)
                {
                    /* Always Program the PCT(Parameters) */
                    m_Flash.m_Sections[i].Checked = true;
                    n += 1;
                }
            }
        }

        // Implement IDisposable.
        public void Dispose()
        {
            // Dispose(true) runs the teardown, then SuppressFinalize removes this object from
            // finalization.
            Dispose(true);
            // Take this object off the finalization queue.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) releases the managed resources
        // when called directly or indirectly by a user's code.
        protected virtual void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
        {
            // A call with disposing false does nothing.
            if (disposing)
            {
                DestroySelsatiaDevice();
            }
        }
    }

}
