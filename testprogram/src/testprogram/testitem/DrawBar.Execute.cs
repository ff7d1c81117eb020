/*
 * Runs a touch-drawing test on the device's full-screen canvas. Execute opens the device and then
 * takes one of two paths. Sub type 5 goes to an external drawing program, set up by
 * ParseIndependentDraw. Every other sub type goes through RunDrawing and then CleanUp. RunDrawing
 * allocates buffers in Allocate, resets the stage in StartStage and polls the touches. The loop
 * ends when a check routine sets m_flagNext (pass), or when the user, the failure tolerance or the
 * time limit stops it; m_flagRetry restarts the stage instead. CleanUp, which Execute calls after
 * every RunDrawing, frees the unmanaged stroke lists and size cells that Allocate made.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace testprogram.testitem
{
    /// <summary>
    /// The run of a drawing test on the full-screen canvas. Sub types 0-4 read StrValue as
    /// TestType;PathWidth(mm);FrameWidth(mm);TestTime(s, 0 = none);FailureTolerance; LowLimit is
    /// the number of fingers of the free drawing (0 = free test) and HighLimit the time the test
    /// may take, in seconds (0 = no limit). Sub type 5 runs the external program its StrValue
    /// names.
    /// </summary>
    public partial class DrawBar
    {
        public int ox;
        public int oy;
        /// <summary>
        /// The touch containers, the direction arrays and the stroke heads are all sized for this
        /// many fingers, and the test's finger count is capped to it.
        /// </summary>
        private const int MaxFingers = 20;

        /// <summary>The frame/cross drawing of the simple test: the same drawing as the advanced one.</summary>
        public void new_update_drawing_frame_with_cross_check(int TestType, int Stage, bool Pass)
        {
            new_show_graph_of_frame_or_cross_test(TestType, Stage, Pass);
        }

        /// <summary>
        /// Returns field p_Index as an int, or p_Default when that field is missing or not a
        /// number. For example, fields {"2","x"} give 2 at index 0 and the default at index 1 or 5.
        /// </summary>
        private static int Field(string[] p_Fields, int p_Index, int p_Default)
        {
            int value;
            return (p_Fields.Length > p_Index && int.TryParse(p_Fields[p_Index], out value)) ? value : p_Default;
        }

        /// <summary>"Draw.exe;2;30;30;60;3;3;3": program;draw type;frame width;line width;time limit;failure tolerance;continuous times;start with 1-9-5.</summary>
        private void ParseIndependentDraw()
        {
            // Only the program name has no default. Any later field that is missing or unreadable
            // falls back to the default in its Field call.
            string[] f = m_StrValue.Split(';');
            m_ExecutionFileName = f[0].Trim();
            m_EventType = Field(f, 1, 2);
            m_PathHeight = Field(f, 2, 30);
            m_PathWidth = Field(f, 3, 30);
            m_TimeLimit = Field(f, 4, 60);
            m_FailureLimits = Field(f, 5, 3);
            m_PointSize = Field(f, 6, 3);
            m_DrawingPattern = Field(f, 7, 3);
            // The panel size is kept in whole mm. The device reports tenths, so 1565 becomes 156
            // by integer division.
            m_LCD_W_mm = m_SelsatiaDevice.Command_LCD_W_mm_x10 / 10;
            m_LCD_H_mm = m_SelsatiaDevice.Command_LCD_H_mm_x10 / 10;
        }

        /// <summary>Buffers for the touches and the per-finger stroke lists, and the test's settings.</summary>
        private unsafe void Allocate()
        {
            string[] f = m_StrValue.Split(';');
            m_TestType = Field(f, 0, 0);
            m_PathWidth = Field(f, 1, 10);
            m_FrameWidth = Field(f, 2, 5);
            m_TestTime = Field(f, 3, 0);
            m_UseTestTime = m_TestTime > 0 ? 1 : 0;
            m_FailureTolerance = Field(f, 4, 3);
            m_UseFailureTolerance = 1;
            m_DoNotUseAlertWindow = 0;
            m_DrawType = 1;
            // Sub type 0 with LowLimit below 1 is a free test that needs one finger. With LowLimit
            // 3 it needs 3 fingers down together. Sub type 4 always needs 10, and all others need
            // 1. A LowLimit of 25 is capped to 20.
            m_FreeTest = (m_SubType == 0 && m_LowLimit < 1);
            m_NbOfFingerTest = (m_SubType == 0) ? Math.Max(1, (int)m_LowLimit) : (m_SubType == 4 ? 10 : 1);
            m_NbOfFingerTest = Math.Min(m_NbOfFingerTest, MaxFingers);
            m_Touches = new pelrevan.TouchesContainer(MaxFingers);
            m_prevTouches = new pelrevan.TouchesContainer(MaxFingers);
            m_PrevXForDirectionCheck = new int[MaxFingers];
            m_PrevYForDirectionCheck = new int[MaxFingers];
            // There is one list head per finger, and memset sets every head to null. FreeStrokes
            // stops at a null head, so the lists start empty.
            line_head = (coordinate_head*)Module1.malloc((uint)(MaxFingers * sizeof(coordinate*)));
            Module1.memset(line_head, 0, (uint)(MaxFingers * sizeof(coordinate*)));
            crossline = null;
            m_physicalWidth = (short*)Module1.malloc(2u);
            m_physicalHeight = (short*)Module1.malloc(2u);
            // The panel's size in mm, else the screen's at 96 DPI.
            *m_physicalWidth = (short)(m_SelsatiaDevice.Command_LCD_W_mm_x10 > 0 ? m_SelsatiaDevice.Command_LCD_W_mm_x10 / 10 : ScreenWidth / 3.779527559055);
            *m_physicalHeight = (short)(m_SelsatiaDevice.Command_LCD_H_mm_x10 > 0 ? m_SelsatiaDevice.Command_LCD_H_mm_x10 / 10 : ScreenHeight / 3.779527559055);
            // Each resolution is kept at 1 or more, even when the screen size reads 0 or less.
            m_MaxResolutionWidth = (uint)Math.Max(1, ScreenWidth);
            m_MaxResolutionHeight = (uint)Math.Max(1, ScreenHeight);
        }

        /// <summary>Back to the first stage of the current test type, with empty strokes.</summary>
        private unsafe void StartStage()
        {
            // The previous attempt's strokes are freed and every counter and flag is cleared, so a
            // retry starts the same way as the first attempt.
            FreeStrokes();
            m_DrawTestStage = 0;
            m_DrawTestLineCnt = 0;
            m_pointcount = 0;
            m_MaxTouches = 0;
            m_flagRetry = false;
            m_flagNext = false;
            m_CrossPass = false;
            m_CrossFail = false;
            m_flagOutOfPath = false;
            m_OutOfPathFlag = false;
            m_AnyFingerRemoveFlag = false;
            m_CheckLineInArea = true;
            m_GetTouch = false;
            // The stage clock restarts on every retry. RunDrawing's HighLimit clock does not.
            m_IniTime = Module1.time(0);
            m_tempCountDownTime = -1;
            Compute_Needed_Parameters((int)m_SubType, m_TestType);
            open_touches(m_FreeTest);
        }

        public override void Execute()
        {
            Module1.ConsoleShow("DrawBar::Execute()");
            ResetProgress(1, 14);
            m_ErrorCode = 0;
            m_ErrorMsg = "";
            SetProgress(1, 100);
            if (CheckModel() > 0)
            {
                m_ErrorCode = 1001;
                m_ErrorMsg = "Open Device Error";
                FullProgress();
                return;
            }
            raise_EventStartRun(this, EventArgs.Empty);

            // The in-process buffers are never allocated for sub type 5, so CleanUp is not called
            // for it.
            if (m_SubType == 5)
            {
                ParseIndependentDraw();
                CallIndependentDrawTest();
            }
            else
            {
                RunDrawing();
                CleanUp();
            }

            // A fail that no path gave an error code gets the generic 1933.
            m_TestState = (m_Result == 100) ? t_TState.TS_Pass : t_TState.TS_Fail;
            if (m_TestState == t_TState.TS_Fail && m_ErrorCode == 0)
            {
                m_ErrorCode = 1933;
                m_ErrorMsg = "Draw Test Fail";
            }
            m_Console += m_XML_TestName + (m_Result == 100 ? " pass" : " fail") + Environment.NewLine;
            FullProgress();
            raise_EventStopRun(this, EventArgs.Empty);
        }

        /// <summary>Polls the sub type's check until its flags or the time limit decide.</summary>
        private void RunDrawing()
        {
            // m_Result starts as a fail and only m_flagNext changes it to 100, so every other way
            // out of the loop fails.
            m_Result = 999;
            m_SimpleDrawStageFailCnt = 0;
            Allocate();
            m_SelsatiaDevice.m_FullScreen.m_PressEsc = false;
            m_SelsatiaDevice.ResetHidTouchTouchPacketList();
            m_SelsatiaDevice.ControllerSendCommand(0, 255);
            StartStage();
            int started = Environment.TickCount;
            m_flagDrawCancel = false;
            // Each pass pumps window messages so the canvas can paint and take Esc. The cancel
            // flags are checked before Poll, in this order: too many failures, user cancel,
            // timeout. CheckCorner also sets m_flagDrawCancel, so the first test has to come
            // first; it reports that case as 1933 instead of 1932.
            while (true)
            {
                Application.DoEvents();
                if (m_flagDrawCancel && m_SimpleDrawStageFailCnt > m_FailureTolerance)
                {
                    m_ErrorCode = 1933;
                    m_ErrorMsg = "Draw Test Fail";
                    return;
                }
                if (m_SelsatiaDevice.m_FullScreen.IsDisposed || m_SelsatiaDevice.m_FullScreen.m_PressEsc || m_flagDrawCancel)
                {
                    m_ErrorCode = 1932;
                    m_ErrorMsg = "User Cancel Action";
                    return;
                }
                // HighLimit is in seconds, so 30 ends the test 30000 ms after the first
                // StartStage. Retries do not restart this clock.
                if (m_HighLimit > 0 && Environment.TickCount - started > m_HighLimit * 1000)
                {
                    m_ErrorCode = 1931;
                    m_ErrorMsg = "Draw Test Timeout";
                    return;
                }
                Poll();
                if (m_flagRetry)
                {
                    // A retry resets the stage but keeps the failure count and the start time.
                    StartStage();
                }
                else if (m_flagNext)
                {
                    m_Result = 100;
                    return;
                }
                Module1.Sleep(2);
            }
        }

        /// <summary>
        /// Sub types 1 and 2 pass the touches to the frame and cross routines, which set the flags.
        /// For sub type 2, TestType 1 means cross only, 2 means a clockwise frame in one stage, and
        /// any other value means both. Every other sub type goes to PollFingers.
        /// </summary>
        private void Poll()
        {
            if (m_SubType == 1)
            {
                new_update_touches_frame_or_cross_check(m_BarTouches);
            }
            else if (m_SubType == 2)
            {
                if (m_TestType == 1)
                {
                    new_update_touches_cross_check_only(m_BarTouches);
                }
                else if (m_TestType == 2)
                {
                    new_update_touches_frame_only_clockwise_one_stage(m_BarTouches);
                }
                else
                {
                    new_update_touches_frame_with_cross_check(m_BarTouches);
                }
            }
            else
            {
                PollFingers();
            }
        }

        /// <summary>
        /// Free drawing (0), four points (3) and ten fingers (4): each touch is drawn; free drawing
        /// passes when its fingers were down together and are lifted, ten fingers when ten are
        /// down together, four points when the corners 1 top-left, 2 top-right, 3 bottom-right
        /// and 4 bottom-left were touched in turn.
        /// </summary>
        private void PollFingers()
        {
            // With no new touch report, nothing changes on this pass.
            if (!m_SelsatiaDevice.ControllerGetTouches(m_Touches))
            {
                return;
            }
            int down = 0;
            for (idx = 0; idx < MaxFingers; idx++)
            {
                pelrevan.OneTouch touch = m_Touches.touches[idx];
                // A slot counts as down only when it has a nonzero ID and its tip switch is on.
                if (touch.ID == 0 || !touch.tipsw)
                {
                    continue;
                }
                down++;
                // The touch position is scaled by the canvas size, so an x of 0.5 on a 1920-wide
                // canvas is drawn at 960.
                ximage = (int)(touch.x * touchWindowWidth);
                yimage = (int)(touch.y * touchWindowHeight);
                // The color is picked by touch ID from ten colors in turn, so IDs 1 and 11 share a
                // color.
                trackedTouchesGfxCopy.FillEllipse(myColors[(touch.ID - 1) % 10], ximage - PaintThickness, yimage - PaintThickness, 2 * PaintThickness, 2 * PaintThickness);
                // m_GetTouch allows one corner check per touch-down. It is set by the first down
                // finger and cleared only once no finger is down.
                if (m_SubType == 3 && !m_GetTouch)
                {
                    m_GetTouch = true;
                    CheckCorner(ximage, yimage);
                }
            }
            m_MaxTouches = Math.Max(m_MaxTouches, down);
            if (down == 0)
            {
                m_GetTouch = false;
            }
            if (m_SubType == 4 && down >= 10)
            {
                m_flagNext = true;
            }
            // The pass comes only after every finger has lifted, and only if enough fingers were
            // down together at some point: 1 for the free test, otherwise m_NbOfFingerTest.
            if (m_SubType == 0 && down == 0 && m_MaxTouches >= (m_FreeTest ? 1 : m_NbOfFingerTest))
            {
                m_flagNext = true;
            }
        }

        private void CheckCorner(int p_X, int p_Y)
        {
            int rx = m_horizontalCircleWidth / 2;
            int ry = m_verticalCircleWidth / 2;
            // The stage picks the target circle: 0 top-left, 1 top-right, 2 bottom-right, 3
            // bottom-left. On a 1920x1080 canvas with 100-pixel circles, stage 1 is centred at
            // (1870,50) and stage 2 at (1870,1030), with radius 50.
            int cx = (m_DrawTestStage == 1 || m_DrawTestStage == 2) ? touchWindowWidth - rx : rx;
            int cy = (m_DrawTestStage >= 2) ? touchWindowHeight - ry : ry;
            bool inside = CheckPointsInCircle(cx, cy, p_X, p_Y, Math.Max(rx, ry));
            new_update_drawing_four_points_check(m_TestType, m_DrawTestStage, inside);
            // A miss keeps the stage and counts one failure. With a tolerance of 3, the fourth
            // miss sets the cancel flag, which RunDrawing reports as 1933.
            if (!inside)
            {
                if (++m_SimpleDrawStageFailCnt > m_FailureTolerance)
                {
                    m_flagDrawCancel = true;
                }
                return;
            }
            if (++m_DrawTestStage == 4)
            {
                m_flagNext = true;
            }
        }

        private unsafe void FreeStrokes()
        {
            coordinate* p;
            // Each list is freed node by node and its head ends null, so another call frees
            // nothing more. The null check lets this run after CleanUp has freed line_head.
            for (int i = 0; line_head != null && i < MaxFingers; i++)
            {
                while (line_head[i] != null)
                {
                    p = line_head[i];
                    line_head[i] = line_head[i]->next;
                    Module1.free(p);
                }
            }
            while (crossline != null)
            {
                p = crossline;
                crossline = crossline->next;
                Module1.free(p);
            }
        }

        /// <summary>Frees the strokes and buffers and closes the canvas.</summary>
        public unsafe void CleanUp()
        {
            // The strokes must be freed before the head array that holds their pointers.
            FreeStrokes();
            Module1.free(line_head);
            line_head = null;
            Module1.free(m_physicalWidth);
            m_physicalWidth = null;
            Module1.free(m_physicalHeight);
            m_physicalHeight = null;
            if (m_SelsatiaDevice != null && m_SelsatiaDevice.m_FullScreen != null)
            {
                close_touches();
            }
        }
    }
}
