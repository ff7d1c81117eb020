/*
 * Runs one polling pass of a touch drawing test: it may redraw a countdown, reads the current
 * touches from m_SelsatiaDevice, paints each pressed point, and appends every moved point to
 * unmanaged linked lists. Test types 0 and 2 keep one list per previous-touch slot in line_head,
 * and test type 1 keeps the single list crossline. When all fingers have lifted, the recorded
 * stroke is judged. Type 0 steps m_DrawTestStage from 0 to 3 through CheckFirstPointLastPoint,
 * type 2 judges a single stroke, and type 1 checks the start and end corners and how straight the
 * diagonal is. A failure frees the lists, increments m_SimpleDrawStageFailCnt and sets m_flagRetry
 * or m_flagDrawCancel, while success sets m_flagNext and m_CrossPass. Paths that reach the end
 * copy the touches into m_prevTouches, which the next call uses to draw and record segments.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Microsoft.Win32;

#pragma warning disable CS0618, CS0219, CS0162

namespace testprogram.testitem
{
    public partial class DrawBar : TestItem
    {
        /// <summary>
        /// Each call handles one poll and returns nothing. It reports its outcome only through
        /// fields such as m_flagRetry, m_flagDrawCancel, m_flagNext, m_CrossPass and
        /// m_DrawTestStage, and the state for a stroke in progress (lists, m_pointcount,
        /// m_MaxTouches) lives in fields so that it carries over from one call to the next.
        /// </summary>
        public unsafe void new_update_touches_frame_or_cross_check(Panel BarTouches)
        {
            // b_x and b_y first hold a finger's movement from its previous to its current pixel.
            // In the cross evaluation they hold the lowest projected point, and t_x and t_y hold
            // the highest, so the distance between the two pairs gives the spread.
            double b_x = default;
            double b_y = default;
            double t_x = default;
            double t_y = default;

            // Becomes true only when the slope from the first to the last cross point is strictly
            // positive. A zero slope, or NaN when both points coincide, leaves it false, which
            // selects the anti-diagonal branch of the straightness check.
            bool left_to_right = default;

            unsafe
            {
                // p walks the unmanaged coordinate lists and holds each node while it is released;
                // p_ below plays the same role in some of the release loops.
                coordinate* p = null;
                int length = default;
                coordinate* p_ = null;
                System.Drawing.StringFormat format = default;
                System.Drawing.Font drawFont = default;
                // L1 and L2 first hold the x of the last and first cross point, then the
                // intercepts of the two reference lines. slope_line first holds a movement angle
                // and later the slope of the reference diagonal.
                double L1 = default, L2 = default, percentage = default, slope_line = default, slope_line_orthogonal = default;
                // nouse_1 and nouse_0 hold a finger's previous position in window pixels. nouse_3
                // and nouse_2 hold the y of the first and last cross point, and later serve as the
                // rise and run of the reference diagonal.
                int nouse_1 = default, nouse_0 = default, nouse_2 = default, nouse_3 = default;
                int n = default;
                Exception e = default;
                System.Drawing.Brush TestLineTime_TextualBrush_white = default, TestLineTime_TextualBrush_blue = default, TestLineTime_TextualBrush_black = default;
                // Corners of the countdown square; they are built only when the displayed number
                // changes.
                Point[] q = null;
                string errHelp = null;
                Module1.ConsoleShow("DrawBar::update_touches_frame_or_cross_check()");

                // Once the fail count exceeds the tolerance, this call only sets the cancel flag
                // and does nothing else, so touches are neither read nor drawn. With a tolerance
                // of 3, the call after the fourth failure cancels.
                if (m_SimpleDrawStageFailCnt > m_FailureTolerance)
                {
                    m_flagDrawCancel = true;
                }
                else
                {
                    // The label size scales with the path width: a width of 80 gives size 20.
                    drawFont = new System.Drawing.Font("Arial", m_horizontalPathWidth / 4);
                    format = new System.Drawing.StringFormat();
                    format.Alignment = System.Drawing.StringAlignment.Center;
                    format.LineAlignment = System.Drawing.StringAlignment.Center;
                    TestLineTime_TextualBrush_white = new System.Drawing.SolidBrush(System.Drawing.Color.White);
                    // Blue and black are taken from the shared stock brushes, while the white text
                    // brush is created here.
                    TestLineTime_TextualBrush_blue = System.Drawing.Brushes.Blue;
                    TestLineTime_TextualBrush_black = System.Drawing.Brushes.Black;
                    long Ticks = default;
                    int elapsedTicks = default;
                    System.Drawing.RectangleF rectF;


                    // The countdown runs only when test time is switched on. Ticks from
                    // Module1.time(0) are subtracted from m_IniTime, and the difference is taken as
                    // already elapsed units of m_TestTime. Convert.ToInt32 throws if that
                    // difference does not fit in an int.
                    if (m_UseTestTime == 1) //TestTime-on
                    {
                        // Module1.time(0) is read on every poll while the countdown is active, and
                        // its difference from m_IniTime is the number of units already used.
                        Ticks = Module1.time(0);
                        elapsedTicks = Convert.ToInt32(Ticks - m_IniTime);
                        // Remaining units. For example, with m_TestTime 30 and 12 elapsed, the
                        // square shows 18.
                        length = m_TestTime - elapsedTicks;
                        // The square is repainted only when the number differs from the last one
                        // drawn, so many polls within the same unit leave the display alone.
                        if (length != m_tempCountDownTime)
                        {
                            // A 160 by 160 square centred on the touch window. In a 1920 by 1080
                            // window it spans from (880,460) to (1040,620).
                            q = new Point[4];
                            q[0] = new System.Drawing.Point(touchWindowWidth / 2 - 80, touchWindowHeight / 2 - 80);
                            q[1] = new System.Drawing.Point(touchWindowWidth / 2 - 80 + 160, touchWindowHeight / 2 - 80);
                            q[2] = new System.Drawing.Point(touchWindowWidth / 2 - 80 + 160, touchWindowHeight / 2 - 80 + 160);
                            q[3] = new System.Drawing.Point(touchWindowWidth / 2 - 80, touchWindowHeight / 2 - 80 + 160);

                            // Test type 0 gets a blue square and every other type gets a black
                            // one, and the white number is drawn over it.
                            if (m_TestType == 0)
                            {

                                trackedTouchesGfxCopy.FillPolygon(TestLineTime_TextualBrush_blue, q);
                            }
                            else
                            {
                                trackedTouchesGfxCopy.FillPolygon(TestLineTime_TextualBrush_black, q);
                            }

                            rectF = new RectangleF(touchWindowWidth / 2 - 80, touchWindowHeight / 2 - 80, 160, 160);
                            trackedTouchesGfxCopy.DrawString(length + "", drawFont, TestLineTime_TextualBrush_white, rectF, format);
                            m_tempCountDownTime = length;
                            // Time has run out. The stage and counters return to their starting
                            // values, the timer restarts, a retry is requested, and the call
                            // returns before reading any touches. Only the per-finger lists (type
                            // 0) or the cross list (type 1) are released here.
                            if (m_tempCountDownTime <= 0)
                            {
                                m_DrawTestStage = 0;
                                m_CheckLineInArea = true;
                                m_flagRetry = true;
                                m_pointcount = 0;
                                m_MaxTouches = 0;
                                m_IniTime = Module1.time(0);
                                if (m_TestType == 0)
                                {
                                    for (int i = 0; i < m_NbOfFingerTest; i++)
                                    {
                                        while (line_head[i] != null)
                                        {
                                            p = line_head[i];
                                            line_head[i] = line_head[i]->next;
                                            Module1.free(p);
                                        }
                                    }
                                }
                                else if (m_TestType == 1)
                                {
                                    while (crossline != null)
                                    {
                                        p = crossline;
                                        crossline = crossline->next;
                                        Module1.free(p);
                                    }
                                }

                                // Returning here also skips the copy into m_prevTouches at the
                                // end.
                                q = null;
                                return;
                            }
                            else
                            {
                                q = null;
                            }
                        }
                    }



                    // If the device read fails, the call ends with nothing changed, and
                    // m_prevTouches still holds the last poll that reached the end.
                    if (!m_SelsatiaDevice.ControllerGetTouches(m_Touches))
                    {
                        return;
                    }
                    // With no touches reported, drawing is skipped, but the finger count and
                    // stroke evaluation below still run, and that is where a completed lift is
                    // detected.
                    if (m_Touches.nTotal != 0)
                    {
                        // idx is a field, not a local, and only the first m_NbOfFingerTest touch
                        // slots are examined.
                        for (idx = 0; idx < m_NbOfFingerTest; idx++)
                        {
                            // IDs of 0 or above 20 are skipped. The ID later selects a colour
                            // through (ID - 1) % 10, so IDs 1 and 11 share a colour.
                            if (m_Touches.touches[idx].ID == 0 || m_Touches.touches[idx].ID > 20) continue;
                            // A thickness of 1 maps to zimage 0, which means a single pixel; any
                            // other thickness is used as a circle diameter.
                            if (PaintThickness == 1)
                            {
                                zimage = 0;
                            }
                            else
                            {
                                zimage = PaintThickness;
                            }
                            // Normalised touch coordinates are scaled to window pixels. F1 mirrors
                            // x and F2 mirrors y: x = 0.25 in a 1920 wide window gives 480, or
                            // 1440 when mirrored.
                            if (m_SelsatiaDevice.m_FullScreen.m_PressF1 == true)
                            {
                                ximage = touchWindowWidth - (int)(m_Touches.touches[idx].x * touchWindowWidth);
                            }
                            else
                            {
                                ximage = (int)(m_Touches.touches[idx].x * touchWindowWidth);
                            }
                            if (m_SelsatiaDevice.m_FullScreen.m_PressF2 == true)
                            {
                                yimage = touchWindowHeight - (int)(m_Touches.touches[idx].y * touchWindowHeight);
                            }
                            else
                            {
                                yimage = (int)(m_Touches.touches[idx].y * touchWindowHeight);
                            }

                            // The position is computed first, but a slot whose tip is not pressed
                            // is skipped before anything is drawn or recorded.
                            if ((m_Touches.touches[idx].tipsw == false)) continue;

                            // Frame tests require the point to lie in the ring between the outer
                            // frame band and the inner area. With a width of 1920,
                            // m_horizontalFrameWidth 20 and m_horizontalPathWidth 80, x = 10 is
                            // outside the ring, and x = 960 is outside it too when y is also
                            // inside. Test type 1 skips this region check.
                            if (m_TestType == 0 || m_TestType == 2)
                            {
                                if ((ximage < m_horizontalFrameWidth) ||
                                    (ximage > touchWindowWidth - m_horizontalFrameWidth && ximage <= touchWindowWidth) ||
                                    yimage < m_verticalFrameWidth ||
                                    (yimage > touchWindowHeight - m_verticalFrameWidth && yimage <= touchWindowHeight) ||
                                    (ximage > m_horizontalFrameWidth + m_horizontalPathWidth &&
                                        ximage < touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth &&
                                        yimage > m_verticalFrameWidth + m_verticalPathWidth &&
                                        yimage < touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth))
                                {
                                    // m_flagOutOfPath keeps repeated stray points from counting
                                    // extra failures; only a point found while the flag is clear
                                    // charges a failure and clears the lists.
                                    if (!(m_flagOutOfPath))
                                    {
                                        m_SimpleDrawStageFailCnt++;
                                        m_MaxTouches = 0;
                                        for (int i = 0; i < m_NbOfFingerTest; i++)
                                        {
                                            while (line_head[i] != null)
                                            {
                                                p = line_head[i];
                                                line_head[i] = line_head[i]->next;
                                                Module1.free(p);
                                            }
                                        }

                                        m_flagOutOfPath = true;
                                        // A value of 1 shows a Yes/No box: Yes requests a retry
                                        // and No cancels the draw. Any other value waits 2000 via
                                        // Module1.Sleep and then requests a retry without asking.
                                        if (m_DoNotUseAlertWindow == 1)
                                        {
                                            if (System.Windows.Forms.MessageBox.Show("Do you want to try again ?", "Test Fail", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
                                            {
                                                m_flagRetry = true;
                                            }
                                            else
                                            {
                                                m_flagDrawCancel = true;
                                            }
                                        }
                                        else
                                        {
                                            Module1.Sleep(2000);
                                            m_flagRetry = true;
                                        }
                                        return;
                                    }
                                }
                            }
                            // Painting stops and the call ends if the full-screen window has been
                            // disposed or trackedTouchesGfx is null. This also skips the copy into
                            // m_prevTouches.
                            if (m_SelsatiaDevice.m_FullScreen.IsDisposed || trackedTouchesGfx == null) return;
                            // Thickness 0 paints one pixel; otherwise a filled circle of diameter
                            // zimage is painted, centred on the touch. With zimage 6, the square
                            // around it starts 3 pixels left of and above the point.
                            if (zimage == 0)
                            {
                                trackedTouchesGfxCopy.FillRectangle(myColors[(m_Touches.touches[idx].ID - 1) % 10], ximage, yimage, 1, 1);
                            }
                            else
                            {
                                try
                                {
                                    Rectangle rectangle = new Rectangle(ximage - (zimage / 2), yimage - (zimage / 2), zimage, zimage);
                                    trackedTouchesGfxCopy.FillEllipse(myColors[(m_Touches.touches[idx].ID - 1) % 10], rectangle);
                                }
                                catch (Exception man_e)
                                {
                                    // If painting throws, the message is kept and the rest of this
                                    // finger's processing is skipped, so no segment is recorded
                                    // for it on this poll.
                                    e = man_e;
                                    errHelp = e.Message;
                                    continue;
                                }
                            }

                            // Segments are drawn and points recorded only when m_DrawType is
                            // positive; otherwise touches are only painted as dots.
                            if (m_DrawType > 0)
                            {
                                // The same ID is searched for among the previous poll's slots. The
                                // matching slot index n, not the current idx, selects which
                                // line_head list receives the point.
                                for (n = 0; n < m_NbOfFingerTest; n++)
                                {
                                    if (m_prevTouches.touches[n].ID == m_Touches.touches[idx].ID &&
                                        m_prevTouches.touches[n].tipsw == true)
                                    {
                                        // The previous position goes through the same mirroring as
                                        // the current one, so both ends of the segment share a
                                        // coordinate system. It is also stored per slot in the
                                        // direction-check arrays.
                                        if (m_SelsatiaDevice.m_FullScreen.m_PressF1 == true)
                                        {
                                            nouse_1 = touchWindowWidth - (int)(m_prevTouches.touches[n].x * touchWindowWidth);
                                            m_PrevXForDirectionCheck[n] = nouse_1;
                                        }
                                        else
                                        {
                                            nouse_1 = (int)(m_prevTouches.touches[n].x * touchWindowWidth);
                                            m_PrevXForDirectionCheck[n] = nouse_1;
                                        }
                                        if (m_SelsatiaDevice.m_FullScreen.m_PressF2 == true)
                                        {
                                            nouse_0 = touchWindowHeight - (int)(m_prevTouches.touches[n].y * touchWindowHeight);
                                            m_PrevYForDirectionCheck[n] = nouse_0;
                                        }
                                        else
                                        {
                                            nouse_0 = (int)(m_prevTouches.touches[n].y * touchWindowHeight);
                                            m_PrevYForDirectionCheck[n] = nouse_0;
                                        }

                                        // A point is recorded only when the finger moved at least
                                        // one pixel, so a resting finger adds nothing and
                                        // m_pointcount counts actual movements.
                                        if (ximage != nouse_1 || yimage != nouse_0)
                                        {
                                            // Nodes are allocated with Module1.malloc and are
                                            // released one by one with Module1.free in the
                                            // clearing loops, which must run before a list head is
                                            // reset.
                                            coordinate* z = (coordinate*)Module1.malloc((uint)sizeof(coordinate)); //create a structure

                                            // If allocation fails, the message goes to both the
                                            // console text and the log text, every list for the
                                            // current test type is released, and the draw is
                                            // cancelled.
                                            if (z == null)
                                            {
                                                m_Console = m_Console + "Can not allocate a space for new point." + Environment.NewLine;
                                                m_LogContent = "Can not allocate a space for new point." + Environment.NewLine;

                                                if (m_TestType == 0 || m_TestType == 2)
                                                {
                                                    for (int i = 0; i < m_NbOfFingerTest; i++)
                                                    {
                                                        while (line_head[i] != null)
                                                        {
                                                            p = line_head[i];
                                                            line_head[i] = line_head[i]->next;
                                                            Module1.free(p);
                                                        }
                                                    }
                                                }
                                                if (m_TestType == 1)
                                                {
                                                    while (crossline != null)
                                                    {
                                                        p = crossline;
                                                        crossline = crossline->next;
                                                        Module1.free(p);
                                                    }
                                                }
                                                m_flagDrawCancel = true;
                                                return;
                                            }
                                            // The new node becomes the tail, so its next pointer
                                            // must be null for the walks and release loops to
                                            // stop.
                                            z[0].x = ximage;
                                            z[0].y = yimage;
                                            z[0].next = null;

                                            // Appending walks from the head to the tail, so each
                                            // append costs time in proportion to the points
                                            // already in that list.
                                            if (m_TestType == 0 || m_TestType == 2)
                                            {
                                                p = line_head[n];
                                                if (line_head[n] == null)
                                                {
                                                    line_head[n] = z;
                                                }
                                                else
                                                {
                                                    while (p->next != null)
                                                    {
                                                        p = p->next;
                                                    }
                                                    p->next = z;
                                                }
                                            }
                                            else if (m_TestType == 1)
                                            {
                                                p = crossline;
                                                if (crossline == null)
                                                {
                                                    crossline = z;
                                                }
                                                else
                                                {
                                                    while (p->next != null)
                                                    {
                                                        p = p->next;
                                                    }
                                                    p->next = z;
                                                }
                                            }
                                            // The counter is shared by all fingers, and the stroke
                                            // checks below require it to be above 1.
                                            m_pointcount++;
                                        }
                                        // The movement angle comes from atan of dy/dx. A zero dx
                                        // is replaced by 1 to avoid dividing by zero, and pi is
                                        // added when dx is negative so that leftward moves point
                                        // the other way. For example, dx -3 and dy 4 give
                                        // atan(-1.333) = -0.927, plus pi = 2.214 radians.
                                        b_y = (yimage - nouse_0);
                                        b_x = (ximage - nouse_1);
                                        if (b_x == 0)
                                        {
                                            b_x = 1;
                                        }
                                        slope_line = Math.Atan(b_y / b_x);
                                        if (b_x < 0)
                                        {
                                            slope_line = slope_line + Math.PI;
                                        }
                                        // The window is checked again before the segment is drawn.
                                        if (m_SelsatiaDevice.m_FullScreen.IsDisposed || trackedTouchesGfx == null) return;

                                        // This overwrites the field, so on later polls zimage
                                        // becomes 0 and touches are painted as single pixels.
                                        PaintThickness = 1;
                                        trackedTouchesGfxCopy.SmoothingMode = SmoothingMode.None;
                                        // Offsets of half a pixel place the line on pixel centres,
                                        // which keeps thin lines on the expected pixels with
                                        // smoothing turned off.
                                        using (System.Drawing.Pen segmentPen = new System.Drawing.Pen(myColors[(m_Touches.touches[idx].ID - 1) % 10], Convert.ToSingle(PaintThickness)))
                                        trackedTouchesGfxCopy.DrawLine(
                                            segmentPen,
                                            (float)(Convert.ToSingle(nouse_1) + 0.5),
                                            (float)(Convert.ToSingle(nouse_0) + 0.5),
                                            (float)(Convert.ToSingle(ximage) + 0.5),
                                            (float)(Convert.ToSingle(yimage) + 0.5));
                                    }
                                }
                            }
                        }
                    }

                    // realcount counts pressed slots among the first m_NbOfFingerTest, whatever
                    // their ID. A value of 0 means every finger has lifted.
                    realcount = 0;
                    for (idx = 0; idx < m_NbOfFingerTest; idx++)
                    {
                        if (m_Touches.touches[idx].tipsw == true) realcount++;

                    }
                    // For frame tests, m_MaxTouches keeps the largest number of fingers pressed at
                    // the same time during the current attempt.
                    if (m_TestType == 0 || m_TestType == 2)
                    {
                        if (realcount > m_MaxTouches)
                        {
                            m_MaxTouches = realcount;
                        }
                        // A drop in the finger count is a failure unless every required finger was
                        // down at once. In a three-finger test that peaked at two, lifting one
                        // finger fails the attempt.
                        if (realcount < m_MaxTouches)
                        {
                            if (m_MaxTouches < m_NbOfFingerTest)
                            {
                                m_CheckLineInArea = true;
                                m_pointcount = 0;
                                m_MaxTouches = 0;
                                for (int i = 0; i < m_NbOfFingerTest; i++)
                                {
                                    while (line_head[i] != null)
                                    {
                                        p = line_head[i];
                                        line_head[i] = line_head[i]->next;
                                        Module1.free(p);
                                    }
                                }
                                m_SimpleDrawStageFailCnt++;
                                if (m_DoNotUseAlertWindow == 1)
                                {
                                    if (System.Windows.Forms.MessageBox.Show("Do you want to try again ?", "Test Fail", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
                                    {
                                        m_flagRetry = true;
                                    }
                                    else
                                    {
                                        m_flagDrawCancel = true;
                                    }
                                }
                                else
                                {
                                    Module1.Sleep(2000);
                                    m_flagRetry = true;
                                }
                                return;
                            }
                            else
                            {
                                // When every finger was down and one lifts, each finger's list is
                                // checked at once against the current stage's start and end rules.
                                for (int z = 0; z < m_NbOfFingerTest; z++)
                                {
                                    // One bad list is enough to mark the attempt; the loop keeps
                                    // calling the check for the remaining fingers without using
                                    // their results.
                                    if (!CheckFirstPointLastPoint((int)m_SubType, m_TestType, z, m_DrawTestStage))
                                    {
                                        m_CheckLineInArea = false;
                                    }
                                }
                                // The flag is set back to true before leaving so that the next
                                // attempt starts from a passing state.
                                if (m_CheckLineInArea == false)
                                {
                                    m_CheckLineInArea = true;
                                    m_pointcount = 0;
                                    m_MaxTouches = 0;
                                    for (int i = 0; i < m_NbOfFingerTest; i++)
                                    {
                                        while (line_head[i] != null)
                                        {
                                            p = line_head[i];
                                            line_head[i] = line_head[i]->next;
                                            Module1.free(p);
                                        }
                                    }
                                    m_SimpleDrawStageFailCnt++;
                                    if (m_DoNotUseAlertWindow == 1)
                                    {
                                        if (System.Windows.Forms.MessageBox.Show("Do you want to try again ?", "Test Fail", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
                                        {
                                            m_flagRetry = true;
                                        }
                                        else
                                        {
                                            m_flagDrawCancel = true;
                                        }
                                    }
                                    else
                                    {
                                        Module1.Sleep(2000);
                                        m_flagRetry = true;
                                    }
                                    return;
                                }
                            }
                        }
                    }


                    // For test type 0, a stroke is judged only when all fingers have lifted, all
                    // of them were down together at some point, and more than one movement was
                    // recorded. A lift after fewer points does nothing.
                    if (m_TestType == 0)
                    {
                        if (realcount == 0 && m_MaxTouches >= m_NbOfFingerTest && m_pointcount > 1)
                        {
                            // Stages 0 to 3 are checked the same way. Success releases the lists,
                            // advances m_DrawTestStage and asks
                            // new_show_graph_of_frame_or_cross_test to draw the next target.
                            if (m_DrawTestStage == 0)
                            {
                                for (int z = 0; z < m_NbOfFingerTest; z++)
                                {

                                    if (!CheckFirstPointLastPoint((int)m_SubType, m_TestType, z, m_DrawTestStage))
                                    {
                                        m_CheckLineInArea = false;
                                    }
                                }
                                if (m_CheckLineInArea == false)
                                {
                                    for (int i = 0; i < m_NbOfFingerTest; i++)
                                    {
                                        while (line_head[i] != null)
                                        {
                                            p = line_head[i];
                                            line_head[i] = line_head[i]->next;
                                            Module1.free(p);
                                        }
                                    }
                                    m_pointcount = 0;
                                    m_SimpleDrawStageFailCnt++;
                                    m_MaxTouches = 0;
                                    m_CheckLineInArea = true;
                                    if (m_DoNotUseAlertWindow == 1)
                                    {
                                        if (System.Windows.Forms.MessageBox.Show("Do you want to try again ?", "Test Fail", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
                                        {
                                            m_flagRetry = true;
                                        }
                                        else
                                        {
                                            m_flagDrawCancel = true;
                                        }
                                    }
                                    else
                                    {
                                        Module1.Sleep(2000);
                                        m_flagRetry = true;
                                    }
                                    return;
                                }
                                else
                                {
                                    // The lists are released after a passing stage as well,
                                    // because the next stage must start from empty lists and a
                                    // zero point count.
                                    for (int i = 0; i < m_NbOfFingerTest; i++)
                                    {
                                        while (line_head[i] != null)
                                        {
                                            p = line_head[i];
                                            line_head[i] = line_head[i]->next;
                                            Module1.free(p);
                                        }
                                    }
                                    m_pointcount = 0;
                                    // The stage advances only after the lists are cleared, so
                                    // CheckFirstPointLastPoint on the next lift sees only the new
                                    // stroke.
                                    m_DrawTestStage = 1;
                                    m_CheckLineInArea = true;
                                    m_MaxTouches = 0;
                                    // After the next target is drawn, execution continues to the
                                    // end of the method, so this poll's touches still become
                                    // m_prevTouches.
                                    new_show_graph_of_frame_or_cross_test(m_TestType, m_DrawTestStage, true);
                                }
                            }
                            else if (m_DrawTestStage == 1)
                            {
                                // Stage 1 uses the same check with its own stage number passed to
                                // CheckFirstPointLastPoint.
                                for (int z = 0; z < m_NbOfFingerTest; z++)
                                {

                                    if (!CheckFirstPointLastPoint((int)m_SubType, m_TestType, z, m_DrawTestStage))
                                    {
                                        m_CheckLineInArea = false;
                                    }
                                }
                                if (m_CheckLineInArea == false)
                                {
                                    for (int i = 0; i < m_NbOfFingerTest; i++)
                                    {
                                        while (line_head[i] != null)
                                        {
                                            p = line_head[i];
                                            line_head[i] = line_head[i]->next;
                                            Module1.free(p);
                                        }
                                    }
                                    m_pointcount = 0;
                                    m_SimpleDrawStageFailCnt++;
                                    m_MaxTouches = 0;
                                    m_CheckLineInArea = true;
                                    if (m_DoNotUseAlertWindow == 1)
                                    {
                                        if (System.Windows.Forms.MessageBox.Show("Do you want to try again ?", "Test Fail", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
                                        {
                                            m_flagRetry = true;
                                        }
                                        else
                                        {
                                            m_flagDrawCancel = true;
                                        }
                                    }
                                    else
                                    {
                                        Module1.Sleep(2000);
                                        m_flagRetry = true;
                                    }
                                    return;
                                }
                                else
                                {
                                    for (int i = 0; i < m_NbOfFingerTest; i++)
                                    {
                                        while (line_head[i] != null)
                                        {
                                            p = line_head[i];
                                            line_head[i] = line_head[i]->next;
                                            Module1.free(p);
                                        }
                                    }
                                    m_pointcount = 0;
                                    m_DrawTestStage = 2;
                                    m_CheckLineInArea = true;
                                    m_MaxTouches = 0;
                                    new_show_graph_of_frame_or_cross_test(m_TestType, m_DrawTestStage, true);
                                }
                            }
                            else if (m_DrawTestStage == 2)
                            {
                                // Stage 2: a failure here releases the lists and asks again
                                // exactly as in the earlier stages.
                                for (int z = 0; z < m_NbOfFingerTest; z++)
                                {

                                    if (!CheckFirstPointLastPoint((int)m_SubType, m_TestType, z, m_DrawTestStage))
                                    {
                                        m_CheckLineInArea = false;
                                    }
                                }
                                if (m_CheckLineInArea == false)
                                {
                                    for (int i = 0; i < m_NbOfFingerTest; i++)
                                    {
                                        while (line_head[i] != null)
                                        {
                                            p = line_head[i];
                                            line_head[i] = line_head[i]->next;
                                            Module1.free(p);
                                        }
                                    }
                                    m_pointcount = 0;
                                    m_SimpleDrawStageFailCnt++;
                                    m_MaxTouches = 0;
                                    m_CheckLineInArea = true;
                                    if (m_DoNotUseAlertWindow == 1)
                                    {
                                        if (System.Windows.Forms.MessageBox.Show("Do you want to try again ?", "Test Fail", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
                                        {
                                            m_flagRetry = true;
                                        }
                                        else
                                        {
                                            m_flagDrawCancel = true;
                                        }
                                    }
                                    else
                                    {
                                        Module1.Sleep(2000);
                                        m_flagRetry = true;
                                    }
                                    return;
                                }
                                else
                                {
                                    for (int i = 0; i < m_NbOfFingerTest; i++)
                                    {
                                        while (line_head[i] != null)
                                        {
                                            p = line_head[i];
                                            line_head[i] = line_head[i]->next;
                                            Module1.free(p);
                                        }
                                    }
                                    m_pointcount = 0;
                                    m_DrawTestStage = 3;
                                    m_CheckLineInArea = true;
                                    m_MaxTouches = 0;
                                    new_show_graph_of_frame_or_cross_test(m_TestType, m_DrawTestStage, true);
                                }
                            }
                            else if (m_DrawTestStage == 3)
                            {
                                // Stage 3 is the last side. Passing it completes the frame test.
                                for (int z = 0; z < m_NbOfFingerTest; z++)
                                {

                                    if (!CheckFirstPointLastPoint((int)m_SubType, m_TestType, z, m_DrawTestStage))
                                    {
                                        m_CheckLineInArea = false;
                                    }
                                }
                                if (m_CheckLineInArea == false)
                                {
                                    for (int i = 0; i < m_NbOfFingerTest; i++)
                                    {
                                        while (line_head[i] != null)
                                        {
                                            p = line_head[i];
                                            line_head[i] = line_head[i]->next;
                                            Module1.free(p);
                                        }
                                    }
                                    m_pointcount = 0;
                                    m_SimpleDrawStageFailCnt++;
                                    m_MaxTouches = 0;
                                    m_CheckLineInArea = true;
                                    if (m_DoNotUseAlertWindow == 1)
                                    {
                                        if (System.Windows.Forms.MessageBox.Show("Do you want to try again ?", "Test Fail", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
                                        {
                                            m_flagRetry = true;
                                        }
                                        else
                                        {
                                            m_flagDrawCancel = true;
                                        }
                                    }
                                    else
                                    {
                                        Module1.Sleep(2000);
                                        m_flagRetry = true;
                                    }
                                    return;
                                }
                                else
                                {
                                    if (m_TestType == 0)
                                    {
                                        for (int i = 0; i < m_NbOfFingerTest; i++)
                                        {
                                            while (line_head[i] != null)
                                            {
                                                p = line_head[i];
                                                line_head[i] = line_head[i]->next;
                                                Module1.free(p);
                                            }
                                        }
                                        // The stage returns to 0 and m_flagNext and m_CrossPass
                                        // are set, then the call returns before the copy into
                                        // m_prevTouches.
                                        m_pointcount = 0;
                                        m_DrawTestStage = 0;
                                        m_flagNext = true;
                                        m_CrossPass = true;
                                        m_CheckLineInArea = true;
                                        m_MaxTouches = 0;
                                        return;
                                    }
                                }
                            }
                        }
                        else if (realcount == 0 && m_MaxTouches < m_NbOfFingerTest && m_pointcount > 1)
                        {
                            // Every finger lifted with movement recorded, but the required number
                            // of fingers was never down together, so the attempt fails.
                            for (int i = 0; i < m_NbOfFingerTest; i++)
                            {
                                while (line_head[i] != null)
                                {
                                    p_ = line_head[i];
                                    line_head[i] = line_head[i]->next;
                                    Module1.free(p_);
                                }
                            }
                            m_pointcount = 0;
                            m_SimpleDrawStageFailCnt++;
                            m_MaxTouches = 0;
                            m_CheckLineInArea = true;
                            if (m_DoNotUseAlertWindow == 1)
                            {
                                if (System.Windows.Forms.MessageBox.Show("Do you want to try again ?", "Test Fail", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
                                {
                                    m_flagRetry = true;
                                }
                                else
                                {
                                    m_flagDrawCancel = true;
                                }
                            }
                            else
                            {
                                Module1.Sleep(2000);
                                m_flagRetry = true;
                            }
                            return;
                        }
                    }
                    // Test type 1 judges a single diagonal stroke once every finger has lifted and
                    // more than one point was recorded. The finger count is not checked for this
                    // type.
                    if (m_TestType == 1)
                    {
                        if (realcount == 0 && m_pointcount > 1)
                        {
                            // Projection extremes start outside any reachable value, so the first
                            // point sets both its maximum and its minimum.
                            double x_max = -32768;
                            double x_min = 32768;
                            double y_max = -32768;
                            double y_min = 32768;
                            // Largest allowed ratio of the stroke's width across the diagonal to
                            // its length along it, that is 1.5 percent.
                            double CrossTolerance = 0.015;

                            p = crossline;
                            // (L2, nouse_3) is the first recorded point, and the walk to the tail
                            // below finds the last one, (L1, nouse_2).
                            L2 = p->x;
                            nouse_3 = p->y;
                            while (p->next != null)
                            {
                                p = p->next;
                            }
                            L1 = p->x;
                            nouse_2 = p->y;
                            // Screen y grows downward, so a positive slope runs from top-left to
                            // bottom-right or the reverse. The y difference is an int, and the
                            // division is done in double because L1 and L2 are doubles.
                            if ((nouse_2 - nouse_3) / (L1 - L2) < 0)
                            {
                                left_to_right = false;
                            }
                            else if ((nouse_2 - nouse_3) / (L1 - L2) > 0)
                            {
                                left_to_right = true;
                            }
                            // These direction checks only set m_CrossFail and do not return, so
                            // judging continues with the corner checks.
                            if (left_to_right == false && m_DrawTestStage == 0)
                            {
                                m_CrossFail = true;
                            }
                            if (L1 < L2 && m_DrawTestStage == 0)
                            {
                                m_CrossFail = true;
                            }
                            if (L1 > L2 && m_DrawTestStage == 1)
                            {
                                m_CrossFail = true;
                            }
                            if (m_DrawTestStage == 0)
                            {
                                // In stage 0 the stroke must start in the top-left corner band (x
                                // at most m_horizontalFrameWidth, y at most m_verticalFrameWidth)
                                // and end in the bottom-right band, no further than the window
                                // edge. With width 1920 and frame 20, an end x of 1905 passes and
                                // 1890 fails.
                                if (L2 > m_horizontalFrameWidth || nouse_3 > m_verticalFrameWidth || L1 < (touchWindowWidth - m_horizontalFrameWidth) || L1 > touchWindowWidth || nouse_2 < (touchWindowHeight - m_verticalFrameWidth) || nouse_2 > touchWindowHeight)
                                {
                                    // This failure path releases only the cross list and does not
                                    // reset m_pointcount or the stage.
                                    m_SimpleDrawStageFailCnt++;
                                    while (crossline != null)
                                    {
                                        p_ = crossline;
                                        crossline = crossline->next;
                                        Module1.free(p_);
                                    }
                                    if (m_DoNotUseAlertWindow == 1)
                                    {
                                        if (System.Windows.Forms.MessageBox.Show("Do you want to try again ?", "Test Fail", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
                                        {
                                            m_flagRetry = true;
                                        }
                                        else
                                        {
                                            m_flagDrawCancel = true;
                                        }
                                    }
                                    else
                                    {
                                        Module1.Sleep(2000);
                                        m_flagRetry = true;
                                    }
                                    return;
                                }
                            }
                            if (m_DrawTestStage == 1)
                            {
                                // In stage 1 the stroke must start in the top-right band and end
                                // in the bottom-left band, with the same frame widths as in stage
                                // 0.
                                if (L2 > touchWindowWidth || L2 < (touchWindowWidth - m_horizontalFrameWidth) || nouse_3 > m_verticalFrameWidth || L1 > m_horizontalFrameWidth || nouse_2 < (touchWindowHeight - m_verticalFrameWidth) || nouse_2 > touchWindowHeight)
                                {
                                    m_SimpleDrawStageFailCnt++;
                                    while (crossline != null)
                                    {
                                        p_ = crossline;
                                        crossline = crossline->next;
                                        Module1.free(p_);
                                    }
                                    if (m_DoNotUseAlertWindow == 1)
                                    {
                                        if (System.Windows.Forms.MessageBox.Show("Do you want to try again ?", "Test Fail", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
                                        {
                                            m_flagRetry = true;
                                        }
                                        else
                                        {
                                            m_flagDrawCancel = true;
                                        }
                                    }
                                    else
                                    {
                                        Module1.Sleep(2000);
                                        m_flagRetry = true;
                                    }
                                    return;
                                }
                            }
                            // The branch follows the drawn slope, not the stage. As long as the
                            // corner bands do not overlap, a stroke that passed stage 1's corner
                            // check has a negative slope and comes here, while one that passed
                            // stage 0 goes to the else branch.
                            if (left_to_right == false)
                            {
                                // The reference is the anti-diagonal with slope -H/W. With L2 = H
                                // it passes through (0,H) and (W,0); for 1920 by 1080 the slope is
                                // -0.5625.
                                nouse_3 = 0 - touchWindowHeight;
                                nouse_2 = touchWindowWidth;
                                slope_line = nouse_3 / (double)nouse_2;
                                L2 = 0 - slope_line * touchWindowWidth;
                                // The perpendicular line has slope W/H and intercept L1 = H. Only
                                // the directions of the two lines matter, because moving either
                                // line sideways does not change the spreads measured below.
                                slope_line_orthogonal = (-1) / slope_line;
                                L1 = touchWindowHeight - slope_line_orthogonal * 0;
                                p = crossline;
                                while (p != null)
                                {
                                    double slope_ = slope_line;
                                    // Each point's line parallel to the reference meets the
                                    // perpendicular line where slope_ * x + L_ =
                                    // slope_line_orthogonal * x + L1. Solving for x gives x_ =
                                    // -(L1 - L_) / (slope_line_orthogonal - slope_).
                                    double L_ = p->y - slope_ * p->x;
                                    double x_ = -(L1 - L_) / (slope_line_orthogonal - slope_);
                                    double y_ = slope_ * x_ + L_;
                                    if (x_ > x_max)
                                    {
                                        t_x = x_;
                                        t_y = y_;
                                        x_max = x_;
                                    }
                                    if (x_ < x_min)
                                    {
                                        b_x = x_;
                                        b_y = y_;
                                        x_min = x_;
                                    }
                                    p = p->next;
                                }
                                // dist1 is the distance between the two extreme meeting points,
                                // which is the stroke's width across the diagonal.
                                double dist1 = Module1.sqrt(Module1.pow(t_x - b_x, 2) + Module1.pow(t_y - b_y, 2));
                                // The second pass projects each point along the perpendicular onto
                                // the reference line, and the extremes are taken by y.
                                p = crossline;
                                while (p != null)
                                {
                                    double slope_ = (slope_line_orthogonal);
                                    double L_ = p->y - slope_ * p->x;
                                    double x_ = -(L2 - L_) / (slope_line - slope_);
                                    double y_ = slope_ * x_ + L_;
                                    if (y_ > y_max)
                                    {
                                        t_x = x_;
                                        t_y = y_;
                                        y_max = y_;
                                    }
                                    if (y_ < y_min)
                                    {
                                        b_x = x_;
                                        b_y = y_;
                                        y_min = y_;
                                    }
                                    p = p->next;
                                }
                                // dist2 is the stroke's length along the diagonal.
                                double dist2 = Module1.sqrt(Module1.pow(t_x - b_x, 2) + Module1.pow(t_y - b_y, 2));
                                // The ratio compares width to length. A 20 pixel spread over a
                                // 1500 pixel stroke gives 0.0133, which passes, while 30 pixels
                                // gives 0.02, which fails. If dist2 is 0 the ratio is infinite or
                                // NaN, and either fails the test below.
                                percentage = dist1 / dist2;
                                // With m_enableTarget at 0 the straightness ratio is computed but
                                // not enforced, and the stroke passes on its corners alone.
                                if (m_enableTarget != 0)
                                {
                                    if (!(percentage <= CrossTolerance))
                                    {
                                        m_SimpleDrawStageFailCnt++;
                                        while (crossline != null)
                                        {
                                            p_ = crossline;
                                            crossline = crossline->next;
                                            Module1.free(p_);
                                        }
                                        if (m_DoNotUseAlertWindow == 1)
                                        {
                                            if (System.Windows.Forms.MessageBox.Show("Do you want to try again ?", "Test Fail", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
                                            {
                                                m_flagRetry = true;
                                            }
                                            else
                                            {
                                                m_flagDrawCancel = true;
                                            }
                                        }
                                        else
                                        {
                                            Module1.Sleep(2000);
                                            m_flagRetry = true;
                                        }
                                        return;
                                    }
                                    else
                                    {
                                        // A straight enough stroke completes the cross test: both
                                        // pass flags are set and the list is released.
                                        m_CrossPass = true;
                                        m_flagNext = true;
                                        while (crossline != null)
                                        {
                                            p_ = crossline;
                                            crossline = crossline->next;
                                            Module1.free(p_);
                                        }
                                    }
                                }
                                else
                                {
                                    m_CrossPass = true;
                                    m_flagNext = true;
                                    while (crossline != null)
                                    {
                                        p_ = crossline;
                                        crossline = crossline->next;
                                        Module1.free(p_);
                                    }
                                }
                                // m_DrawTestLineCnt counts completed diagonals, and the stage is
                                // not changed on this path.
                                m_pointcount = 0;
                                m_DrawTestLineCnt++;
                            }
                            else
                            {
                                // The reference here has slope H/W, the direction from top-left to
                                // bottom-right. With L2 = -H it runs parallel to that diagonal,
                                // and the perpendicular has slope -W/H through the origin (L1 =
                                // 0).
                                nouse_2 = 0 - touchWindowWidth;
                                nouse_3 = 0 - touchWindowHeight;
                                slope_line = nouse_3 / (double)nouse_2;
                                // As in the other branch, these intercepts only position the
                                // lines; the measured spreads depend only on the two slopes.
                                L2 = 0 - slope_line * touchWindowWidth;
                                slope_line_orthogonal = (-1) / slope_line;
                                L1 = 0 - slope_line_orthogonal * 0;
                                p = crossline;
                                while (p != null)
                                {
                                    double slope_ = (slope_line);
                                    double L_ = p->y - slope_ * p->x;
                                    double x_ = -(L1 - L_) / (slope_line_orthogonal - slope_);
                                    double y_ = slope_ * x_ + L_;
                                    if (x_ > x_max)
                                    {
                                        t_x = x_;
                                        t_y = y_;
                                        x_max = x_;
                                    }
                                    if (x_ < x_min)
                                    {
                                        b_x = x_;
                                        b_y = y_;
                                        x_min = x_;
                                    }
                                    p = p->next;
                                }
                                // dist1 is the width across the diagonal, found from the x
                                // extremes on the perpendicular line.
                                double dist1 = Module1.sqrt(Module1.pow(t_x - b_x, 2) + Module1.pow(t_y - b_y, 2));
                                p = crossline;
                                while (p != null)
                                {
                                    double slope_ = (slope_line_orthogonal);
                                    double L_ = p->y - slope_ * p->x;
                                    double x_ = -(L2 - L_) / (slope_line - slope_);
                                    double y_ = (slope_ * x_ + L_);
                                    if (y_ > y_max)
                                    {
                                        t_x = x_;
                                        t_y = y_;
                                        y_max = y_;
                                    }
                                    if (y_ < y_min)
                                    {
                                        b_x = x_;
                                        b_y = y_;
                                        y_min = y_;
                                    }
                                    p = p->next;
                                }

                                // dist2 is the length along the diagonal, from the y extremes of
                                // the points projected onto the reference line.
                                double dist2 = Module1.sqrt(Module1.pow(t_x - b_x, 2) + Module1.pow(t_y - b_y, 2));
                                percentage = (dist1 / dist2);
                                // A failed straightness check returns at once. The tolerance of
                                // 0.015 is the same as for the other diagonal.
                                if (m_enableTarget != 0)
                                {
                                    if (!(percentage <= CrossTolerance))
                                    {
                                        m_SimpleDrawStageFailCnt++;
                                        while (crossline != null)
                                        {
                                            p_ = crossline;
                                            crossline = crossline->next;
                                            Module1.free(p_);
                                        }
                                        if (m_DoNotUseAlertWindow == 1)
                                        {
                                            if (System.Windows.Forms.MessageBox.Show("Do you want to try again ?", "Test Fail", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
                                            {
                                                m_flagRetry = true;
                                            }
                                            else
                                            {
                                                m_flagDrawCancel = true;
                                            }
                                        }
                                        else
                                        {
                                            Module1.Sleep(2000);
                                            m_flagRetry = true;
                                        }
                                        return;
                                    }
                                }
                                // Success here releases the list and moves to stage 1, the second
                                // diagonal, whose target is drawn by
                                // new_show_graph_of_frame_or_cross_test.
                                while (crossline != null)
                                {
                                    p_ = crossline;
                                    crossline = crossline->next;
                                    Module1.free(p_);
                                }
                                m_pointcount = 0;
                                m_DrawTestStage = 1;
                                m_DrawTestLineCnt++;
                                new_show_graph_of_frame_or_cross_test(m_TestType, m_DrawTestStage, true);
                            }
                        }
                    }
                    // Test type 2 is judged like a single stage of type 0. All fingers must have
                    // been down together, and each finger's list must pass
                    // CheckFirstPointLastPoint when all have lifted.
                    if (m_TestType == 2)
                    {
                        if (realcount == 0 && m_MaxTouches >= m_NbOfFingerTest && m_pointcount > 1)
                        {
                            for (int z = 0; z < m_NbOfFingerTest; z++)
                            {

                                if (!CheckFirstPointLastPoint((int)m_SubType, m_TestType, z, m_DrawTestStage))
                                {
                                    m_CheckLineInArea = false;
                                }
                            }
                            if (m_CheckLineInArea == false)
                            {
                                for (int i = 0; i < m_NbOfFingerTest; i++)
                                {
                                    while (line_head[i] != null)
                                    {
                                        p = line_head[i];
                                        line_head[i] = line_head[i]->next;
                                        Module1.free(p);
                                    }
                                }
                                m_pointcount = 0;
                                m_SimpleDrawStageFailCnt++;
                                m_MaxTouches = 0;
                                m_CheckLineInArea = true;
                                if (m_DoNotUseAlertWindow == 1)
                                {
                                    if (System.Windows.Forms.MessageBox.Show("Do you want to try again ?", "Test Fail", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
                                    {
                                        m_flagRetry = true;
                                    }
                                    else
                                    {
                                        m_flagDrawCancel = true;
                                    }
                                }
                                else
                                {
                                    Module1.Sleep(2000);
                                    m_flagRetry = true;
                                }
                                return;
                            }
                            else
                            {
                                // On success the lists are released and both pass flags are set,
                                // but there is no return, so the call still reaches the copy into
                                // m_prevTouches.
                                for (int i = 0; i < m_NbOfFingerTest; i++)
                                {
                                    while (line_head[i] != null)
                                    {
                                        p = line_head[i];
                                        line_head[i] = line_head[i]->next;
                                        Module1.free(p);
                                    }
                                }
                                m_pointcount = 0;
                                m_flagNext = true;
                                m_CrossPass = true;
                                m_CheckLineInArea = true;
                                m_MaxTouches = 0;
                            }
                        }
                        else if (realcount == 0 && m_MaxTouches < m_NbOfFingerTest && m_pointcount > 1)
                        {
                            // Every finger lifted without the required number ever being down
                            // together, so the attempt fails just as it does for type 0.
                            for (int i = 0; i < m_NbOfFingerTest; i++)
                            {
                                while (line_head[i] != null)
                                {
                                    p_ = line_head[i];
                                    line_head[i] = line_head[i]->next;
                                    Module1.free(p_);
                                }
                            }
                            m_pointcount = 0;
                            m_SimpleDrawStageFailCnt++;
                            m_MaxTouches = 0;
                            m_CheckLineInArea = true;
                            if (m_DoNotUseAlertWindow == 1)
                            {
                                if (System.Windows.Forms.MessageBox.Show("Do you want to try again ?", "Test Fail", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
                                {
                                    m_flagRetry = true;
                                }
                                else
                                {
                                    m_flagDrawCancel = true;
                                }
                            }
                            else
                            {
                                Module1.Sleep(2000);
                                m_flagRetry = true;
                            }
                            return;
                        }
                    }
                    // Only polls that reach this line update m_prevTouches. Calls that return
                    // earlier leave the older touches there for the next segment comparison.
                    m_prevTouches.Assign(m_Touches);
                    // m_FingerCount keeps the highest number of pressed fingers seen so far and is
                    // never lowered here.
                    if (realcount > m_FingerCount)
                    {
                        m_FingerCount = realcount;
                    }
                }
            }
        }
    }
}
