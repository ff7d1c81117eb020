/*
 * Runs one step of a touch-drawing test in which the user traces a frame and crossing diagonal
 * paths on screen, with one finger or several, stage by stage. Each call may first redraw a
 * countdown square and, when time runs out, reset the whole test. It then reads one touch sample
 * from the controller and maps each contact to window pixels. It draws the contact, flags it if it
 * leaves the allowed path, and may link it to the previous sample with a stored, drawn segment.
 * Once every finger has lifted, it passes or fails the current stage using state that lives across
 * calls: m_DrawTestStage, the per-finger point lists in line_head, the peak finger count and the
 * fault flags.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml.Serialization;
using testprogram.testitem;

namespace testprogram.testitem
{
    public partial class DrawBar : TestItem
    {
        /// <summary>
        /// Handles one controller sample per call, so it is meant to be called repeatedly. Results
        /// are reported only through fields such as m_flagDrawCancel, m_flagRetry, m_flagNext and
        /// m_CrossPass, not through a return value. Every early return skips the copy into
        /// m_prevTouches at the end, so the next call still compares against the older sample.
        /// </summary>
        public unsafe void new_update_touches_frame_with_cross_check(Panel BarTouches)
        {
            // Always true; the touch tip switches and the F1/F2 flags are compared against it, so
            // each comparison is simply a test for true.
            bool IniSelsatiaTouches = true;
            Module1.ConsoleShow("DrawBar::update_touches_frame_with_cross_check()");

            // The font size is a quarter of the horizontal path width, so the countdown digits
            // scale with the path. The size must come out positive, because Font rejects a zero or
            // negative size.
            Font CountdownFont = new Font("Arial", m_horizontalPathWidth / 4);
            StringFormat CountdownStrFormat = new StringFormat();
            CountdownStrFormat.Alignment = StringAlignment.Center;
            CountdownStrFormat.LineAlignment = StringAlignment.Center;
            Brush WhiteBrush = new SolidBrush(Color.White);
            Brush BlueBrush = Brushes.Blue;
            Brush BlackBrush = Brushes.Black;
            Brush GrennBrush = Brushes.GreenYellow;
            // Holds the four corners of the countdown square only while it is being drawn; it is
            // nulled again afterwards.
            Point[] count_down_points = null;
            // The countdown runs only when the timed mode value is exactly 1.
            if (m_UseTestTime == 1)
            {
                long passedTime = Module1.time(0);
                // Elapsed time is the current Module1.time value minus m_IniTime, which is
                // captured when the test starts and again whenever the countdown expires.
                int passedSecond = Convert.ToInt32(passedTime - m_IniTime);
                int countdownNum = (m_TestTime - passedSecond);
                // The square is redrawn only when the displayed number changes, so
                // m_tempCountDownTime caches the last value drawn. For example, with m_TestTime 30
                // and 5 elapsed, 25 is drawn once; later calls that still give 25 skip the
                // drawing.
                if (countdownNum != m_tempCountDownTime)
                {
                    // The corners describe a 160 by 160 square centred in the window. With an 800
                    // by 600 window, the square runs from (320,220) to (480,380).
                    count_down_points = new Point[4];
                    count_down_points[0] = new Point(touchWindowWidth / 2 - 80, touchWindowHeight / 2 - 80);
                    count_down_points[1] = new Point((touchWindowWidth / 2 - 80) + 160, (touchWindowHeight / 2 - 80));
                    count_down_points[2] = new Point((touchWindowWidth / 2 - 80) + 160, (touchWindowHeight / 2 - 80) + 160);
                    count_down_points[3] = new Point((touchWindowWidth / 2 - 80), (touchWindowHeight / 2 - 80) + 160);
                    // The background colour also shows progress. In test type 0 it turns
                    // green-yellow once the stage is past 4, which means the final stage has
                    // passed; before that it is black. Test type 1 always uses blue.
                    if (m_TestType == 0)
                    {
                        if (m_DrawTestStage > 4)
                            trackedTouchesGfxCopy.FillPolygon(GrennBrush, count_down_points);
                        else
                            trackedTouchesGfxCopy.FillPolygon(BlackBrush, count_down_points);
                    }
                    else
                    {
                        trackedTouchesGfxCopy.FillPolygon(BlueBrush, count_down_points);
                    }
                    // This is the same square as the polygon, so the centred StringFormat puts the
                    // number in the middle of the square that was just painted.
                    RectangleF MyRectangleF = new RectangleF(touchWindowWidth / 2 - 80, touchWindowHeight / 2 - 80, 160, 160);
                    trackedTouchesGfxCopy.DrawString(countdownNum.ToString(), CountdownFont, WhiteBrush, MyRectangleF, CountdownStrFormat);
                    m_tempCountDownTime = countdownNum;
                    // Time has run out. The test falls back to stage 0, clears the peak finger
                    // count, the point count and the failure count, and redraws the first stage's
                    // guide. It then restarts the timer, so the countdown begins again from
                    // m_TestTime.
                    if (m_tempCountDownTime <= 0)
                    {
                        m_DrawTestStage = 0;
                        m_flagRetry = true;
                        m_pointcount = 0;
                        m_MaxTouches = 0;
                        m_SimpleDrawStageFailCnt = 0;
                        new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, true);
                        m_IniTime = Module1.time(0);
                        // Frees every finger's point list so that the restarted stage begins with
                        // empty lists.
                        for (int i = 0; i < m_NbOfFingerTest; i++)
                        {
                            // Each node's next pointer is read before the node is freed, because
                            // the freed node cannot be read afterwards. The loop ends with
                            // line_head[i] null, the empty-list state that later append code
                            // checks for.
                            while (line_head[i] != null)
                            {
                                coordinate* pFreeHead = line_head[i];
                                line_head[i] = line_head[i]->next;
                                Module1.free(pFreeHead);
                            }
                        }
                        // When this mode is set, a timeout ends the test as cancelled and does not
                        // process the current sample. Otherwise processing continues into the
                        // touch handling below.
                        if (m_CountdownAndShowFail == 1)
                        {
                            count_down_points = null;
                            m_flagDrawCancel = true;
                            return;
                        }
                    }
                    count_down_points = null;
                }
            }
            // If the controller read fails, nothing else happens on this call, including the later
            // pass/fail check and the update of the previous sample.
            if (!m_SelsatiaDevice.ControllerGetTouches(m_Touches)) return;
            // With no contacts in the sample, the drawing loop is skipped, but the lift-off
            // evaluation below still runs on this sample.
            if (m_Touches.nTotal != 0)
            {
                // idx, ximage, yimage and zimage are class fields, not locals, so their values
                // outlive this loop. idx is reused by the finger count loop further down.
                for (idx = 0; idx < m_NbOfFingerTest; idx++)
                {
                    if (m_Touches.touches[idx].ID == 0 || m_Touches.touches[idx].ID > 20) continue;// Windows 7 maximum can drive 20 fingers.
                    // A thickness of 1 is treated as single-pixel drawing, with zimage 0. Any
                    // other thickness is used as the diameter of a dot.
                    if (PaintThickness == 1) zimage = 0;
                    else zimage = PaintThickness;
                    // Touch coordinates are fractions of the window size. With F1 set, x is
                    // mirrored: on a 1920-pixel-wide window, x = 0.25 gives 480 normally and 1920
                    // − 480 = 1440 when mirrored. F2 mirrors y against the height in the same way.
                    if (m_SelsatiaDevice.m_FullScreen.m_PressF1 == IniSelsatiaTouches)
                        ximage = touchWindowWidth - (int)(m_Touches.touches[idx].x * touchWindowWidth);
                    else
                        ximage = (int)(m_Touches.touches[idx].x * touchWindowWidth);
                    if (m_SelsatiaDevice.m_FullScreen.m_PressF2 == IniSelsatiaTouches)
                        yimage = touchWindowHeight - (int)(m_Touches.touches[idx].y * touchWindowHeight);
                    else
                        yimage = (int)(m_Touches.touches[idx].y * touchWindowHeight);
                    // Only contacts whose tip switch is down are checked and drawn; hovering or
                    // lifted contacts are ignored.
                    if (m_Touches.touches[idx].tipsw)
                    {
                        // Test type 0 allows the four frame bands and two diagonal bands.
                        if (m_TestType == 0)
                        {
                            // Because && binds tighter than ||, this is an OR of four clauses. The
                            // first is the left or right vertical band, limited to the vertical
                            // frame margins. The second is the top or bottom horizontal band,
                            // limited to the horizontal margins. The last two are the regions
                            // between the y values that get_y_value_in_equation returns for the
                            // coefficient pairs 1/2 and 4/3, each kept inside the frame margins.
                            // With a frame width of 50 and a path width of 100 on a 1920-wide
                            // window, the vertical bands cover x 50–150 and 1770–1870.
                            bool onPath =
                                ((ximage <= m_horizontalFrameWidth + m_horizontalPathWidth && ximage >= m_horizontalFrameWidth) ||
                                 (ximage >= touchWindowWidth - (m_horizontalFrameWidth + m_horizontalPathWidth) && ximage <= touchWindowWidth - m_horizontalFrameWidth)) &&
                                (yimage <= touchWindowHeight - m_verticalFrameWidth && yimage >= m_verticalFrameWidth) ||
                                ((yimage <= m_verticalFrameWidth + m_verticalPathWidth && yimage >= m_verticalFrameWidth) ||
                                 (yimage >= touchWindowHeight - (m_verticalFrameWidth + m_verticalPathWidth) && yimage <= touchWindowHeight - m_verticalFrameWidth)) &&
                                (ximage <= touchWindowWidth - m_horizontalFrameWidth && ximage >= m_horizontalFrameWidth) ||
                                (yimage <= get_y_value_in_equation(m_a1, m_b1, ximage) && yimage >= get_y_value_in_equation(m_a2, m_b2, ximage) && ximage >= m_horizontalFrameWidth && ximage <= touchWindowWidth - m_horizontalFrameWidth && yimage >= m_verticalFrameWidth && yimage <= touchWindowHeight - m_verticalFrameWidth) ||
                                (yimage <= get_y_value_in_equation(m_a4, m_b4, ximage) && yimage >= get_y_value_in_equation(m_a3, m_b3, ximage) && ximage >= m_horizontalFrameWidth && ximage <= touchWindowWidth - m_horizontalFrameWidth && yimage >= m_verticalFrameWidth && yimage <= touchWindowHeight - m_verticalFrameWidth);
                            // One point off the path is enough to fail the stage. The flag is only
                            // set here and is cleared only on a failed-stage retry, so it stays
                            // set until that stage is judged.
                            if (!onPath)
                            {
                                m_OutOfPathFlag = true;
                            }
                        }
                        else if (m_TestType == 1)
                        {
                            // Test type 1 checks only the frame bands. The outer condition is true
                            // when the point is outside both vertical bands or outside the
                            // vertical margins.
                            if ((ximage > m_horizontalFrameWidth + m_horizontalPathWidth || ximage < m_horizontalFrameWidth) && (ximage < touchWindowWidth - (m_horizontalFrameWidth + m_horizontalPathWidth) || ximage > touchWindowWidth - m_horizontalFrameWidth) ||
                                yimage > touchWindowHeight - m_verticalFrameWidth || yimage < m_verticalFrameWidth)
                            {
                                // The inner condition is the same test for the horizontal bands.
                                // The point is off the path only when it misses both kinds of
                                // band.
                                if ((yimage > m_verticalFrameWidth + m_verticalPathWidth || yimage < m_verticalFrameWidth) && (yimage < touchWindowHeight - (m_verticalFrameWidth + m_verticalPathWidth) || yimage > touchWindowHeight - m_verticalFrameWidth) ||
                                    ximage > touchWindowWidth - m_horizontalFrameWidth || ximage < m_horizontalFrameWidth)
                                {
                                    m_OutOfPathFlag = true;
                                }
                            }
                        }

                        // Drawing stops for the whole call if the full-screen form is gone or the
                        // tracking graphics were released. This prevents drawing on a disposed
                        // surface.
                        if (m_SelsatiaDevice.m_FullScreen.IsDisposed) return;
                        if (null == trackedTouchesGfx) return;
                        // The colour index (ID − 1) % 10 is always 0 to 9, because IDs outside 1
                        // to 20 were skipped above. For example, IDs 3 and 13 share a colour.
                        if (zimage == 0) trackedTouchesGfxCopy.FillRectangle(myColors[(m_Touches.touches[idx].ID - 1) % 10], ximage, yimage, 1, 1); // Draw
                        else
                        {
                            try
                            {
                                // The dot is centred on the touch point. With zimage 6, the box
                                // starts 3 pixels left of and above the point.
                                Rectangle CircleBrushRectangle = new Rectangle(ximage - zimage / 2, yimage - zimage / 2, zimage, zimage);
                                trackedTouchesGfxCopy.FillEllipse(myColors[(m_Touches.touches[idx].ID - 1) % 10], CircleBrushRectangle);
                            }
                            catch (Exception e)
                            {
                                String excep_str = e.Message;
                                // If the dot cannot be drawn, the rest of this contact's handling
                                // is skipped, including the segment and point storage below.
                                continue;
                            }
                        }

                        // When m_DrawType is positive, each contact is also joined to where the
                        // same finger was in the previous sample.
                        if (m_DrawType > 0)
                        {
                            for (int j = 0; j < m_NbOfFingerTest; j ++)
                            {
                                // A previous slot matches when it has the same contact ID and its
                                // tip was down. A finger that has just touched down therefore gets
                                // a dot but no segment and no stored point.
                                if (m_prevTouches.touches[j].ID == m_Touches.touches[idx].ID && m_prevTouches.touches[j].tipsw == IniSelsatiaTouches)
                                {
                                    // The previous position is mapped with the same mirroring as
                                    // the current one. oy holds the previous x and ox holds the
                                    // previous y.
                                    if (m_SelsatiaDevice.m_FullScreen.m_PressF1 == IniSelsatiaTouches)
                                        oy = touchWindowWidth - (int)((m_prevTouches.touches[j].x) * touchWindowWidth);
                                    else
                                        oy = (int)(m_prevTouches.touches[j].x * touchWindowWidth);
                                    if (m_SelsatiaDevice.m_FullScreen.m_PressF2 == IniSelsatiaTouches)
                                        ox = touchWindowHeight - (int)((m_prevTouches.touches[j].y) * touchWindowHeight);
                                    else
                                        ox = (int)((m_prevTouches.touches[j].y) * touchWindowHeight);
                                    // A point is stored only when the finger has moved, so
                                    // repeated samples at the same pixel do not grow the list or
                                    // m_pointcount.
                                    if (ximage != oy || yimage != ox)
                                    {
                                        coordinate* current = (coordinate*)Module1.malloc((uint)sizeof(coordinate));
                                        // If the allocation fails, the message is appended to the
                                        // console text and replaces the log content. The point
                                        // lists are freed and the test is cancelled.
                                        if (current == null)
                                        {
                                            m_Console = m_Console + "Can not allocate a space for new point." + Environment.NewLine;
                                            m_LogContent = "Can not allocate a space for new point." + Environment.NewLine;
                                            // Type 0 frees the per-finger lists; type 1 frees the
                                            // crossline list instead.
                                            if (m_TestType == 0)
                                            {
                                                for (int k = 0; k < m_NbOfFingerTest; k ++)
                                                {
                                                    while (line_head[k] != null)
                                                    {
                                                        coordinate* pFreeHead = line_head[k];
                                                        line_head[k] = line_head[k]->next;
                                                        Module1.free(pFreeHead);
                                                    }
                                                }
                                            }
                                            else if (m_TestType == 1)
                                            {
                                                while (crossline != null)
                                                {
                                                    coordinate* pFreeHead = crossline;
                                                    crossline = crossline->next;
                                                    Module1.free(pFreeHead);
                                                }
                                            }
                                            m_flagDrawCancel = true;
                                            return;
                                        }
                                        current->x = ximage;
                                        current->y = yimage;
                                        current->next = null;
                                        // The point goes into the list of the previous-sample slot
                                        // j, not the current slot idx, so a finger's points stay
                                        // together even if its slot index changes. The append
                                        // walks to the tail each time: with A→B already stored, C
                                        // is linked after B.
                                        coordinate* prev = line_head[j];
                                        if (line_head[j] == null)
                                        {
                                            line_head[j] = current;
                                        }
                                        else
                                        {
                                            while (prev->next != null)
                                                prev = prev->next;
                                            prev->next = current;
                                        }
                                        // m_pointcount totals stored points across all fingers.
                                        // The stage is judged only once it exceeds 1.
                                        m_pointcount++;
                                    }
                                    if (m_SelsatiaDevice.m_FullScreen.IsDisposed) return;
                                    if (null == trackedTouchesGfx) return;
                                    // Setting the thickness to 1 here means zimage becomes 0 for
                                    // the following contacts and calls, so all later dots are
                                    // single pixels.
                                    PaintThickness = 1;
                                    trackedTouchesGfxCopy.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                                    // The 0.5 offsets place the line ends on pixel centres, and
                                    // smoothing is off so the line stays pixel-exact. The pen is
                                    // disposed after each segment.
                                    using (System.Drawing.Pen segmentPen = new Pen(myColors[(m_Touches.touches[idx].ID - 1) % 10], Convert.ToSingle(PaintThickness)))
                                    trackedTouchesGfxCopy.DrawLine(segmentPen,
                                        Convert.ToSingle(oy) + 0.5f, Convert.ToSingle(ox) + 0.5f, Convert.ToSingle(ximage) + 0.5f, Convert.ToSingle(yimage) + 0.5f);
                                }
                            }
                            continue;
                        }
                    }
                }
            }
            //check real_count
            realcount = 0;
            // Counts the slots whose tip is down in this sample, read from the same m_Touches
            // buffer as the drawing loop.
            for (idx = 0; idx < m_NbOfFingerTest; idx ++)
            {
                if (m_Touches.touches[idx].tipsw == IniSelsatiaTouches)
                    realcount++;
            }
            // m_MaxTouches is the peak number of simultaneous fingers during the current attempt.
            // It is reset to 0 after every stage decision.
            if (realcount > m_MaxTouches) m_MaxTouches = realcount;
            // When fewer fingers are down than the peak, some finger has lifted early. Each
            // finger's stroke is then checked with CheckFirstPointLastPoint, and any false result
            // marks the attempt as faulty. The flag stays set until a failed-stage retry clears
            // it.
            if (realcount < m_MaxTouches && m_AnyFingerRemoveFlag == false)
            {
                for (int j = 0; j < m_NbOfFingerTest; j++)
                {
                    if (CheckFirstPointLastPoint((Int32)m_SubType, m_TestType, j, m_DrawTestStage) == false)
                    {
                        m_AnyFingerRemoveFlag = true;
                    }
                }
            }
            // A stage is judged only after all fingers have lifted, at least the required number
            // of fingers were used, and more than one point was stored.
            if (realcount == 0 && m_MaxTouches >= m_NbOfFingerTest && m_pointcount > 1)
            {
                if (m_DrawTestStage == 0)
                {
                    // Every finger's stroke must pass CheckFirstPointLastPoint for this stage. A
                    // single false result fails the stage.
                    for (int j = 0; j < m_NbOfFingerTest; j++)
                    {
                        if (CheckFirstPointLastPoint((Int32)m_SubType, m_TestType, j, m_DrawTestStage) == false)
                        {
                            m_CheckLineInArea = false;
                        }   
                    }
                    // The stage fails if any point left the path, a finger lifted early, or a
                    // stroke failed its check. The guide is redrawn with false, and the stored
                    // points are discarded.
                    if (m_OutOfPathFlag == true || m_AnyFingerRemoveFlag == true || m_CheckLineInArea == false)
                    {
                        new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, false);
                        for (int clear_counter = 0; clear_counter < m_NbOfFingerTest; clear_counter ++)
                        {
                            while (line_head[clear_counter] != null)
                            {
                                coordinate* pFreeHead = line_head[clear_counter];
                                line_head[clear_counter] = line_head[clear_counter]->next;
                                Module1.free(pFreeHead);
                            }
                        }
                        m_pointcount = 0;
                        // Failures are counted only when tolerance is enabled. For example, with a
                        // tolerance of 2, failures 1 and 2 lead to a retry and the third cancels
                        // the test, because 3 > 2.
                        if (m_UseFailureTolerance != 0)
                            m_SimpleDrawStageFailCnt++;
                        if (m_SimpleDrawStageFailCnt > m_FailureTolerance)
                        {
                            m_flagDrawCancel = true;
                            return;
                        }
                        // Retry: all per-attempt flags and the peak count are cleared so the same
                        // stage starts fresh on the next touch.
                        m_flagRetry = true;
                        m_MaxTouches = 0;
                        m_CheckLineInArea = true;
                        m_OutOfPathFlag = false;
                        m_AnyFingerRemoveFlag = false;
                        return;
                    }
                    else
                    {
                        // Pass: the points are discarded, the failure count is reset, the stage
                        // moves to 1, and its guide is drawn with true. m_DrawTestLineCnt counts
                        // the lines passed.
                        for (int clear_counter = 0; clear_counter < m_NbOfFingerTest; clear_counter ++)
                        {
                            while (line_head[clear_counter] != null)
                            {
                                coordinate* pFreeHead = line_head[clear_counter];
                                line_head[clear_counter] = line_head[clear_counter]->next;
                                Module1.free(pFreeHead);
                            }
                        }
                        m_pointcount = 0;
                        m_SimpleDrawStageFailCnt = 0;
                        m_DrawTestStage = 1;
                        new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, true);
                        m_DrawTestLineCnt ++;
                        m_CheckLineInArea = true;
                        m_MaxTouches = 0;
                    }
                }
                else if (m_DrawTestStage == 1)
                {
                    // Stage 1 follows the same judge, retry and advance pattern as stage 0, and
                    // moves on to stage 2 when it passes.
                    for (int j = 0; j < m_NbOfFingerTest; j++)
                    {
                        if (CheckFirstPointLastPoint((Int32)m_SubType, m_TestType, j, m_DrawTestStage) == false)
                        {
                            m_CheckLineInArea = false;
                        }
                    }
                    if (m_OutOfPathFlag == true || m_AnyFingerRemoveFlag == true || m_CheckLineInArea == false)
                    {
                        new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, false);
                        for (int clear_counter = 0; clear_counter < m_NbOfFingerTest; clear_counter ++)
                        {
                            while (line_head[clear_counter] != null)
                            {
                                coordinate* pFreeHead = line_head[clear_counter];
                                line_head[clear_counter] = line_head[clear_counter]->next;
                                Module1.free(pFreeHead);
                            }
                        }
                        m_pointcount = 0;
                        if (m_UseFailureTolerance != 0)
                            m_SimpleDrawStageFailCnt++;
                        if (m_SimpleDrawStageFailCnt > m_FailureTolerance)
                        {
                            m_flagDrawCancel = true;
                            return;
                        }
                        m_flagRetry = true;
                        m_MaxTouches = 0;
                        m_CheckLineInArea = true;
                        m_OutOfPathFlag = false;
                        m_AnyFingerRemoveFlag = false;
                        return;
                    }
                    else
                    {
                        for (int clear_counter = 0; clear_counter < m_NbOfFingerTest; clear_counter ++)
                        {
                            while (line_head[clear_counter] != null)
                            {
                                coordinate* pFreeHead = line_head[clear_counter];
                                line_head[clear_counter] = line_head[clear_counter]->next;
                                Module1.free(pFreeHead);
                            }
                        }
                        m_pointcount = 0;
                        m_SimpleDrawStageFailCnt = 0;
                        m_DrawTestStage = 2;
                        new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, true);
                        m_DrawTestLineCnt ++;
                        m_CheckLineInArea = true;
                        m_MaxTouches = 0;
                    }
                }
                else if (m_DrawTestStage == 2)
                {
                    // Stage 2 uses the same pattern and advances to stage 3.
                    for (int j = 0; j < m_NbOfFingerTest; j++)
                    {
                        if (CheckFirstPointLastPoint((Int32)m_SubType, m_TestType, j, m_DrawTestStage) == false)
                        {
                            m_CheckLineInArea = false;
                        }
                    }
                    if (m_OutOfPathFlag == true || m_AnyFingerRemoveFlag == true || m_CheckLineInArea == false)
                    {
                        new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, false);
                        for (int clear_counter = 0; clear_counter < m_NbOfFingerTest; clear_counter ++)
                        {
                            while (line_head[clear_counter] != null)
                            {
                                coordinate* pFreeHead = line_head[clear_counter];
                                line_head[clear_counter] = line_head[clear_counter]->next;
                                Module1.free(pFreeHead);
                            }
                        }
                        m_pointcount = 0;
                        if (m_UseFailureTolerance != 0)
                            m_SimpleDrawStageFailCnt++;
                        if (m_SimpleDrawStageFailCnt > m_FailureTolerance)
                        {
                            m_flagDrawCancel = true;
                            return;
                        }
                        m_flagRetry = true;
                        m_MaxTouches = 0;
                        m_CheckLineInArea = true;
                        m_OutOfPathFlag = false;
                        m_AnyFingerRemoveFlag = false;
                        return;
                    }
                    else
                    {
                        for (int clear_counter = 0; clear_counter < m_NbOfFingerTest; clear_counter ++)
                        {
                            while (line_head[clear_counter] != null)
                            {
                                coordinate* pFreeHead = line_head[clear_counter];
                                line_head[clear_counter] = line_head[clear_counter]->next;
                                Module1.free(pFreeHead);
                            }
                        }
                        m_pointcount = 0;
                        m_SimpleDrawStageFailCnt = 0;
                        m_DrawTestStage = 3;
                        new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, true);
                        m_DrawTestLineCnt ++;
                        m_CheckLineInArea = true;
                        m_MaxTouches = 0;
                    }
                }
                else if (m_DrawTestStage == 3)
                {
                    // Stage 3 is judged in the same way, but what happens on a pass depends on the
                    // test type.
                    for (int j = 0; j < m_NbOfFingerTest; j ++)
                    {
                        if (CheckFirstPointLastPoint((Int32)m_SubType, m_TestType, j, m_DrawTestStage) == false)
                        {
                            m_CheckLineInArea = false;
                        }
                    }
                    if (m_OutOfPathFlag == true || m_AnyFingerRemoveFlag == true || m_CheckLineInArea == false)
                    {
                        new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, false);
                        for (int clear_counter = 0; clear_counter < m_NbOfFingerTest; clear_counter ++)
                        {
                            while (line_head[clear_counter] != null)
                            {
                                coordinate* pFreeHead = line_head[clear_counter];
                                line_head[clear_counter] = line_head[clear_counter]->next;
                                Module1.free(pFreeHead);
                            }
                        }
                        m_pointcount = 0;
                        if (m_UseFailureTolerance != 0)
                            m_SimpleDrawStageFailCnt++;
                        if (m_SimpleDrawStageFailCnt > m_FailureTolerance)
                        {
                            m_flagDrawCancel = true;
                            return;
                        }
                        m_flagRetry = true;
                        m_MaxTouches = 0;
                        m_CheckLineInArea = true;
                        m_OutOfPathFlag = false;
                        m_AnyFingerRemoveFlag = false;
                        return;
                    }
                    else
                    {
                        // Type 0 continues to stage 4 with a new guide.
                        if (m_TestType == 0)
                        {
                            for (int clear_counter = 0; clear_counter < m_NbOfFingerTest; clear_counter ++)
                            {
                                while (line_head[clear_counter] != null)
                                {
                                    coordinate* pFreeHead = line_head[clear_counter];
                                    line_head[clear_counter] = line_head[clear_counter]->next;
                                    Module1.free(pFreeHead);
                                }
                            }
                            m_pointcount = 0;
                            m_SimpleDrawStageFailCnt = 0;
                            m_DrawTestStage = 4;
                            new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, true);
                            m_DrawTestLineCnt ++;
                            m_CheckLineInArea = true;
                            m_MaxTouches = 0;
                        }
                        else if (m_TestType == 1)
                        {
                            // Type 1 ends here: four stages make up its whole test. It sets
                            // m_flagNext and m_CrossPass without changing the stage or the line
                            // count.
                            for (int clear_counter = 0; clear_counter < m_NbOfFingerTest; clear_counter ++)
                            {
                                while (line_head[clear_counter] != null)
                                {
                                    coordinate* pFreeHead = line_head[clear_counter];
                                    line_head[clear_counter] = line_head[clear_counter]->next;
                                    Module1.free(pFreeHead);
                                }
                            }
                            m_pointcount = 0;
                            m_SimpleDrawStageFailCnt = 0;
                            m_flagNext = true;
                            m_CrossPass = true;
                            m_CheckLineInArea = true;
                            m_MaxTouches = 0;
                            return;
                        }
                    }
                }
                else if (m_DrawTestStage == 4)
                {
                    // Stage 4 uses the same pattern and advances to stage 5.
                    for (int j = 0; j < m_NbOfFingerTest; j ++)
                    {
                        if (CheckFirstPointLastPoint((Int32)m_SubType, m_TestType, j, m_DrawTestStage) == false)
                        {
                            m_CheckLineInArea = false;
                        }
                    }
                    if (m_OutOfPathFlag == true || m_AnyFingerRemoveFlag == true || m_CheckLineInArea == false)
                    {
                        new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, false);
                        for (int clear_counter = 0; clear_counter < m_NbOfFingerTest; clear_counter ++)
                        {
                            while (line_head[clear_counter] != null)
                            {
                                coordinate* pFreeHead = line_head[clear_counter];
                                line_head[clear_counter] = line_head[clear_counter]->next;
                                Module1.free(pFreeHead);
                            }
                        }
                        m_pointcount = 0;
                        if (m_UseFailureTolerance != 0)
                            m_SimpleDrawStageFailCnt++;
                        if (m_SimpleDrawStageFailCnt > m_FailureTolerance)
                        {
                            m_flagDrawCancel = true;
                            return;
                        }
                        m_flagRetry = true;
                        m_MaxTouches = 0;
                        m_CheckLineInArea = true;
                        m_OutOfPathFlag = false;
                        m_AnyFingerRemoveFlag = false;
                        return;
                    }
                    else
                    {
                        for (int clear_counter = 0; clear_counter < m_NbOfFingerTest; clear_counter ++)
                        {
                            while (line_head[clear_counter] != null)
                            {
                                coordinate* pFreeHead = line_head[clear_counter];
                                line_head[clear_counter] = line_head[clear_counter]->next;
                                Module1.free(pFreeHead);
                            }
                        }
                        m_pointcount = 0;
                        m_SimpleDrawStageFailCnt = 0;
                        m_DrawTestStage = 5;
                        new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, true);
                        m_DrawTestLineCnt ++;
                        m_CheckLineInArea = true;
                        m_MaxTouches = 0;
                    }
                }
                else if (m_DrawTestStage == 5)
                {
                    // Stage 5 is the last stage of type 0.
                    for (int j = 0; j < m_NbOfFingerTest; j ++)
                    {
                        if (CheckFirstPointLastPoint((Int32)m_SubType, m_TestType, j, m_DrawTestStage) == false)
                        {
                            m_CheckLineInArea = false;
                        }
                    }
                    if (m_OutOfPathFlag == true || m_AnyFingerRemoveFlag == true || m_CheckLineInArea == false)
                    {
                        new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, false);
                        for (int clear_counter = 0; clear_counter < m_NbOfFingerTest; clear_counter ++)
                        {
                            while (line_head[clear_counter] != null)
                            {
                                coordinate* pFreeHead = line_head[clear_counter];
                                line_head[clear_counter] = line_head[clear_counter]->next;
                                Module1.free(pFreeHead);
                            }
                        }
                        m_pointcount = 0;
                        if (m_UseFailureTolerance != 0)
                            m_SimpleDrawStageFailCnt++;
                        if (m_SimpleDrawStageFailCnt > m_FailureTolerance)
                        {
                            m_flagDrawCancel = true;
                            return;
                        }
                        m_flagRetry = true;
                        m_MaxTouches = 0;
                        m_CheckLineInArea = true;
                        m_OutOfPathFlag = false;
                        m_AnyFingerRemoveFlag = false;
                        return;
                    }
                    else
                    {
                        // On a pass, a six-vertex polygon is painted in green-yellow. Three of its
                        // vertices lie near the top-right corner and three near the bottom-left
                        // corner, each one to two path widths in from the window edge.
                        Point[] points = {
                                             new Point(touchWindowWidth - m_horizontalPathWidth * 2, m_verticalPathWidth),
                                             new Point(touchWindowWidth - m_horizontalPathWidth, m_verticalPathWidth),
                                             new Point(touchWindowWidth - m_horizontalPathWidth, m_verticalPathWidth * 2),
                                             new Point(m_horizontalPathWidth * 2, touchWindowHeight - m_verticalPathWidth),
                                             new Point(m_horizontalPathWidth, touchWindowHeight - m_verticalPathWidth),
                                             new Point(m_horizontalPathWidth, touchWindowHeight - m_verticalPathWidth * 2)
                                         };
                        trackedTouchesGfxCopy.FillPolygon(Brushes.GreenYellow, points);
                        points = null;
                        for (int clear_counter = 0; clear_counter < m_NbOfFingerTest; clear_counter ++)
                        {
                            while (line_head[clear_counter] != null)
                            {
                                coordinate* pFreeHead = line_head[clear_counter];
                                line_head[clear_counter] = line_head[clear_counter]->next;
                                Module1.free(pFreeHead);
                            }
                        }
                        m_pointcount = 0;
                        m_SimpleDrawStageFailCnt = 0;
                        // The stage becomes 6, which no branch above handles. Later lift-offs are
                        // therefore not judged again; the caller sees m_flagNext and m_CrossPass.
                        m_DrawTestStage = 6;
                        m_DrawTestLineCnt ++;

                        m_flagNext = true;
                        m_CrossPass = true;
                        m_CheckLineInArea = true;
                        m_MaxTouches = 0;
                        return;
                    }
                }
            }
            else if (realcount == 0 && m_MaxTouches < m_NbOfFingerTest && m_pointcount > 1)
            {
                new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, false);
                // Only the first m_MaxTouches finger lists are freed here, while the stage
                // branches above free all m_NbOfFingerTest lists.
                for (int clear_counter = 0; clear_counter < m_MaxTouches; clear_counter++)
                {
                    while (line_head[clear_counter] != null)
                    {
                        coordinate* pFreeHead = line_head[clear_counter];
                        line_head[clear_counter] = line_head[clear_counter]->next;
                        Module1.free(pFreeHead);
                    }
                }
                m_pointcount = 0;
                if (m_UseFailureTolerance != 0)
                    m_SimpleDrawStageFailCnt++;
                if (m_SimpleDrawStageFailCnt > m_FailureTolerance)
                {
                    m_flagDrawCancel = true;
                    return;
                }
                m_flagRetry = true;
                m_MaxTouches = 0;
                m_CheckLineInArea = true;
                m_OutOfPathFlag = false;
                m_AnyFingerRemoveFlag = false;
                return;
            }
            // The sample is saved as the previous one only when the call reaches this point, so
            // the next call can join segments to it. The order matters: copying earlier would make
            // each contact match itself.
            m_prevTouches.Assign(m_Touches);
            // m_FingerCount records the most fingers seen down at once. Unlike m_MaxTouches, it is
            // never reset in this method.
            if (realcount > m_FingerCount) m_FingerCount = realcount;
        }
    }
  
}
