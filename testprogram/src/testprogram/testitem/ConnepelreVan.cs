/*
 * Runs a reset sequence on the device for subtype 2 and then verifies the device. Every
 * constructor forwards to the matching TestItem constructor and calls SetupDesc, which sets the
 * pass window to 0..1 and turns on console and log output. Execute checks the model first. When
 * that check passes, it disables flash over the debug interface and issues a soft reset. It then
 * drives a two-stage handshake through the device's RebootDevice property, polling with timeouts,
 * and finally requires Vnd_Check_HashCode to return 1. A failed stage stores an error code and
 * message and marks the test failed.
 */
using System;
using System.Windows.Forms;
using testprogram;
using pelrevan;

namespace testprogram.testitem
{
    public class ConnepelreVan: TestItem
    {
        /// <summary>
        /// Builds from an existing TestItem and takes its SubType. lbFinish stays false if
        /// SetupDesc throws, so the finally disposes the base before the exception leaves the
        /// constructor. Every constructor below repeats this guard.
        /// </summary>
        public ConnepelreVan(TestItem p_TestItem)
            : base(p_TestItem)
        {
            bool lbFinish = false;
            try
            {
                SetupDesc(p_TestItem.SubType); // XML SubType
                lbFinish = true;
            }
            finally
            {
                if (lbFinish == false)
                {
                    base.Dispose(true);
                }
            }
            return;
        }

        /// <summary>
        /// Uses the given subtype instead of the one held by p_TestItem, with the same
        /// dispose-on-throw guard.
        /// </summary>
        public ConnepelreVan(uint p_SubType, TestItem p_TestItem)
            : base(p_SubType, p_TestItem)
        {
            bool lbFinish = false;
            try
            {
                SetupDesc(p_SubType); // Input SubType
                lbFinish = true;
            }
            finally
            {
                if (lbFinish == false)
                {
                    base.Dispose(true);
                }
            }

            return;
        }

        /// <summary>
        /// Forwards position, test name and device to the base constructor before SetupDesc runs.
        /// </summary>
        public ConnepelreVan(uint p_SubType, int p_Position, String p_TestName, SelsatiaDevice p_SelsatiaDevice)
            : base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            bool lbFinish = false;
            try
            {
                SetupDesc(p_SubType); // Input SubType
                lbFinish = true;
            }
            finally
            {
                if (lbFinish == false)
                {
                    base.Dispose(true);
                }
            }

            return;
        }

        public ConnepelreVan(uint p_SubType, int p_Position, String p_TestName)
            : base(p_SubType, p_Position, p_TestName)
        {
            bool lbFinish = false;
            try
            {
                SetupDesc(p_SubType); // Input SubType
                lbFinish = true;
            }
            finally
            {
                if (lbFinish == false)
                {
                    base.Dispose(true);
                }
            }

            return;
        }

        public ConnepelreVan(uint p_SubType, int p_Position)
            : base(p_SubType, p_Position)
        {
            bool lbFinish = false;
            try
            {
                SetupDesc(p_SubType); // Input SubType
                lbFinish = true;
            }
            finally
            {
                if (lbFinish == false)
                {
                    base.Dispose(true);
                }
            }

            return;
        }

        /// <summary>
        /// Smallest overload: only the subtype reaches the base constructor.
        /// </summary>
        public ConnepelreVan(uint p_SubType)
            : base(p_SubType)
        {
            bool lbFinish = false;
            try
            {
                SetupDesc(p_SubType); // Input SubType
                lbFinish = true;
            }
            finally
            {
                if (lbFinish == false)
                {
                    base.Dispose(true);
                }
            }

            return;
        }

        /// <summary>
        /// Has nothing to release, but Dispose(true) still calls it before the base dispose.
        /// </summary>
        private void CleanUp()
        {
        }

        public void SetupDesc(uint p_SubType)
        {
            Module1.ConsoleShow("ConnepelreVan::SetupDesc()");

            if (m_SubType == 2)
            {
                m_XML_TestName = "Reset Device";
                m_Description = "Reset Device is intended to send reboot command to device";
                m_Type = "ConnepelreVan\t: Reset Device";
            }

            // Execute branches on this stored value.
            m_SubType = p_SubType;
            // Setup console, log defined
            m_enConsole = true;
            m_enLog = true;
            m_HighLimit = 1;
            m_LowLimit = 0;
        }

        /// <summary>
        /// Resets the error state, checks the model, then runs the reset sequence only for subtype
        /// 2. Other subtypes raise the start and stop events with m_Result at 100 and do not touch
        /// m_TestState.
        /// </summary>
        public override void Execute()
        {
            Module1.ConsoleShow("ConnepelreVan::Execute()");
            ResetProgress(1, 14);

            m_ErrorCode = 0x0;
            m_ErrorMsg = "";

            SetProgress(1, 100);

            // CheckModel above 0 means the device is not open or not supported, so case 1 is the
            // failure path.
            switch (CheckModel() > 0 ? 1 : 0)
            {
                case 1:
                    m_ErrorCode = 1001;
                    m_ErrorMsg = "Open Device Error";
                    FullProgress();
                    break;
                default:
                    raise_EventStartRun(this, new EventArgs());

                    UInt16 lwTimeout;
                    // Starts at the pass value 100. Each later stage runs its checks only while
                    // the value is still 100, so the code and message of the first failure are the
                    // ones kept.
                    m_Result = 100;
                    if (m_SubType == 2)
                    {
                        m_SelsatiaDevice.DebugInterfaceOpen = false; // Debug Interface turn off
                        // Read back right after writing false. When it reads false, the interface
                        // opened below is closed again once MOD_DisableFlash has run, so flash is
                        // disabled before the soft reset.
                        Boolean lbDebugInterfaceOpen = m_SelsatiaDevice.DebugInterfaceOpen;
                        m_SelsatiaDevice.ControllerStartDebugInterface();

                        MOD_DisableFlash();

                        if (lbDebugInterfaceOpen == false)
                        {
                            m_SelsatiaDevice.ControllerStopDebugInterface();
                        }

                        SetRichText("Please wait while watchdog counter expires ...", true);
                        MOD_SoftReset();

                        m_SelsatiaDevice.DebugInterfaceOpen = false; // Debug Interface turn off
                        // Writes 1 and polls every 500 ms until the property reads 12. The loop
                        // breaks once lwTimeout passes 20, which is after 21 polls or about 10.5
                        // s.
                        m_SelsatiaDevice.RebootDevice = 1;
                        lwTimeout = 0;
                        while (m_SelsatiaDevice.RebootDevice != 12)
                        {
                            Module1.Sleep(500);
                            lwTimeout += 1;
                            if (lwTimeout > 20)
                                break;
                        }
                        // Rechecked after the loop because a timeout break and a normal exit end
                        // at the same place. 999 with 1005 marks the first stage as timed out.
                        if (m_SelsatiaDevice.RebootDevice != 12)
                        {
                            m_Result = 999;
                            m_ErrorCode = 1005;
                            m_ErrorMsg = "Timeout to Reset Device";
                        }

                        SetProgress(1, 100);

                        if (m_Result == 100)
                        {
                            // Second stage: writes 2, waits 1 s, then polls every 500 ms for 22
                            // for up to 61 polls, about 30.5 s more. A reading of 23 makes the
                            // loop write 2 again without resetting the poll count.
                            m_SelsatiaDevice.RebootDevice = 2;
                            SetRichText("Please wait while device reset ...", true);
                            Module1.Sleep(1000);
                            lwTimeout = 0;
                            while (m_SelsatiaDevice.RebootDevice != 22)
                            {
                                if (m_SelsatiaDevice.RebootDevice == 23)
                                {
                                    m_SelsatiaDevice.RebootDevice = 2;
                                }
                                Module1.Sleep(500);
                                lwTimeout += 1;
                                if (lwTimeout > 60)
                                    break;
                            }
                            if (m_SelsatiaDevice.RebootDevice != 22)
                            {
                                m_Result = 999;
                                m_ErrorCode = 1006;
                                m_ErrorMsg = "Timeout to Reboot Device";
                            }
                            else
                            {
                                // This extra 2 s pause happens only when the second stage
                                // succeeds, before the hash check.
                                Module1.Sleep(2000);
                            }
                            SetProgress(1, 100);
                        }
                        // Cleared on every path through subtype 2, pass or fail.
                        m_SelsatiaDevice.RebootDevice = 0;

                        // Short-circuit skips Vnd_Check_HashCode entirely when a timeout already
                        // failed the run. Any return other than 1 fails with 1007.
                        if ((m_Result == 100) && (m_SelsatiaDevice.Vnd_Check_HashCode() != 1))
                        {
                            m_Result = 999;
                            m_ErrorCode = 1007;
                            m_ErrorMsg = "Security Key Feedback Error";
                        }

                        if (m_Result == 100)
                        {
                            m_TestState = t_TState.TS_Pass;
                        }
                        else
                        {
                            m_TestState = t_TState.TS_Fail;
                        }
                    }

                    FullProgress();

                    raise_EventStopRun(this, new EventArgs());
                    break;
            } // end-switch(CheckModel())

            return;
        }
        #region IDisposable 成员
        /// <summary>
        /// With disposing true it runs the empty CleanUp and then the base, and the finally still
        /// disposes the base if CleanUp throws. With false it goes straight to the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) // True: being call by user or system, need to clean resource
            {
                try
                {
                    CleanUp();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else // False: being call by CLR, resource of unmanaged object was freed, free your resource only
            {
                base.Dispose(false);
            }
        }
        #endregion
    }
}
