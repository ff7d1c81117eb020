/*
 * Processes one frame of a multi-finger drawing test whose path is checked one stage at a time, up
 * to four stages. Each call may repaint a centered countdown square, then reads the current
 * touches from the device. For each pressed finger it paints a dot and a line from that finger's
 * previous position, and appends each moved position to that finger's native linked list in
 * line_head. Once every finger has lifted after more than one recorded point,
 * check_cloclwise_one_stage judges the lists: a pass advances m_DrawTestStage, and a failure
 * retries or cancels according to the failure tolerance. The call ends by storing the touches in
 * m_prevTouches so the next frame can join segments, and any early return skips that step.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace testprogram.testitem
{
    public partial class DrawBar : TestItem
    {
        /// <summary>
        /// Called once per frame and returns nothing; the outcome is reported only through
        /// m_flagRetry, m_flagNext, m_CrossPass and m_flagDrawCancel, plus the stage and counter
        /// fields it updates.
        /// </summary>
        public unsafe void new_update_touches_frame_only_clockwise_one_stage(Panel BarTouches)
        {
            bool bTrue = true;
            // tmp holds a freshly allocated list node; tmp1 either walks to the tail of a list or
            // steps through the crossline chain while it is freed.
            coordinate* tmp;
            coordinate* tmp1;
            Pen pen01 = null;
            Font font = null;
            StringFormat memFormat = null;
            Brush brush2 = null;
            Brush brush3 = null;
            Brush brush4 = null;
            Brush brush5 = null;
            Point[] bubble3 = null;
            Pen pen02 = null;
            Pen mypen = null;
            Brush brush6 = null;
            Brush brush7 = null;
            Brush brush8 = null;
            string mystring = null;
            Exception es = null;
            PointF[] linePolygon = null;

            Module1.ConsoleShow("DrawBar::update_touches_frame_with_cross_check()");

            pen01 = new Pen(Color.White, 3);
            // The countdown text scales with the path width, so a width of 40 gives a 10-point
            // font.
            font = new Font("Arial", m_horizontalPathWidth / 4);
            memFormat = new StringFormat();
            memFormat.Alignment = StringAlignment.Center;
            memFormat.LineAlignment = StringAlignment.Center;
            brush2 = new SolidBrush(Color.White);
            brush3 = Brushes.Blue;
            brush4 = Brushes.Black;
            brush5 = Brushes.GreenYellow;

            // The countdown runs only when m_UseTestTime is exactly 1; other values skip straight
            // to reading touches.
            if (m_UseTestTime == 1)
            {
                long tempp = Module1.time(0);
                // Elapsed time is the difference between two Module1.time(0) readings, compared
                // against m_TestTime; sectime is the time left, e.g. 30 - 12 = 18.
                int tempTime = Convert.ToInt32(tempp - m_IniTime);
                int sectime = m_TestTime - tempTime;

                // m_tempCountDownTime caches the last value painted, so the square is repainted
                // only when the remaining whole-second value changes, not on every frame.
                if (sectime != m_tempCountDownTime)
                {
                    bubble3 = new Point[4];
                    // The four corners form a 160 by 160 square centered in the touch window; in
                    // an 800 by 600 window they run from (320,220) to (480,380).
                    Point point = new Point(touchWindowWidth / 2 - 80, touchWindowHeight / 2 - 80);
                    Point point2 = new Point(touchWindowWidth / 2 - 80 + 160, touchWindowHeight / 2 - 80);
                    Point point3 = new Point(touchWindowWidth / 2 - 80 + 160, touchWindowHeight / 2 - 80 + 160);
                    Point point4 = new Point(touchWindowWidth / 2 - 80, touchWindowHeight / 2 - 80 + 160);

                    bubble3[0] = point;
                    bubble3[1] = point2;
                    bubble3[2] = point3;
                    bubble3[3] = point4;

                    // Test type 0 uses a black square, which turns green-yellow only past stage 4;
                    // every other test type uses blue.
                    if (m_TestType == 0)
                    {
                        if (m_DrawTestStage > 4)
                        {
                            trackedTouchesGfxCopy.FillPolygon(brush5, bubble3);
                        }
                        else
                        {
                            trackedTouchesGfxCopy.FillPolygon(brush4, bubble3);
                        }
                    }
                    else
                    {
                        trackedTouchesGfxCopy.FillPolygon(brush3, bubble3);
                    }

                    // The text rectangle matches the square, and memFormat centers the number in
                    // both directions.
                    RectangleF rectf2 = new RectangleF(touchWindowWidth / 2 - 80, touchWindowHeight / 2 - 80, 160.0f, 160.0f);
                    RectangleF layoutRectangle = rectf2;
                    trackedTouchesGfxCopy.DrawString(sectime.ToString(), font, brush2, layoutRectangle, memFormat);
                    m_tempCountDownTime = sectime;
                    // When time runs out, the attempt restarts from stage 0 with the retry flag
                    // set and every per-attempt counter cleared.
                    if (m_tempCountDownTime <= 0)
                    {
                        m_DrawTestStage = 0;
                        m_flagRetry = true;
                        m_pointcount = 0;
                        m_MaxTouches = 0;
                        m_SimpleDrawStageFailCnt = 0;
                        // Redraws the stage 0 frame with true before the timer restarts, so the
                        // user sees the fresh starting path.
                        new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, true);
                        // Restarting the reference time makes the next sectime begin again near
                        // m_TestTime.
                        m_IniTime = Module1.time(0);

                        // Each list is freed by reading the head, advancing the head to next, then
                        // freeing the old node, so the head always points at the part not yet
                        // freed and ends as null.
                        for (int ii = 0; ii < m_NbOfFingerTest; ii++)
                        {
                            coordinate* coordinates;
                            while (line_head[ii] != null)
                            {
                                coordinates = line_head[ii];
                                line_head[ii] = coordinates->next;
                                Module1.free(coordinates);
                            }
                        }

                        // With this option set, expiry cancels the test rather than restarting it;
                        // the lists are already freed at this point.
                        if (m_CountdownAndShowFail == 1)
                        {
                            bubble3 = null;
                            m_flagDrawCancel = true;
                            return;
                        }
                    }
                    bubble3 = null;
                }
            }

            // A failed read leaves the lists, counters and m_prevTouches as they are, so the next
            // successful frame still joins to the last stored positions.
            if (m_SelsatiaDevice.ControllerGetTouches(m_Touches) == false)
            {
                return;
            }

            // Painting and point recording happen only when the device reports touches; the
            // pressed-tip count below runs either way.
            if (m_Touches.nTotal != 0)
            {
                mypen = new Pen(Color.RoyalBlue, 3);
                pen02 = new Pen(Color.White, 3);
                brush6 = Brushes.Blue;
                brush7 = Brushes.Green;
                brush8 = Brushes.Red;

                for (idx = 0; idx < m_NbOfFingerTest; idx++)
                {
                    // Slots whose ID is 0 or above 20 are ignored for drawing; only the first
                    // m_NbOfFingerTest slots are examined.
                    if ((m_Touches.touches[idx].ID == 0) || (m_Touches.touches[idx].ID > 20))
                        continue;

                    // A thickness of 1 maps to a size of 0, which selects the single-pixel branch
                    // below instead of a circle.
                    if (PaintThickness == 1)
                        zimage = 0;
                    else
                        zimage = PaintThickness;

                    // Normalized coordinates are scaled to the window and mirrored when F1 is set:
                    // x 0.25 in an 800-wide window gives 200, or 600 when mirrored.
                    if (m_SelsatiaDevice.m_FullScreen.m_PressF1 == bTrue)
                    {
                        ximage = touchWindowWidth - (int)((double)m_Touches.touches[idx].x * touchWindowWidth);
                    }
                    else
                    {
                        ximage = (int)((double)m_Touches.touches[idx].x * touchWindowWidth);
                    }

                    if (m_SelsatiaDevice.m_FullScreen.m_PressF2 == bTrue)
                    {
                        yimage = touchWindowHeight - (int)((double)m_Touches.touches[idx].y * touchWindowHeight);
                    }
                    else
                    {
                        yimage = (int)((double)m_Touches.touches[idx].y * touchWindowHeight);
                    }

                    // The tip check comes after the coordinate mapping, so a lifted finger draws
                    // nothing and adds no segment or point.
                    if (m_Touches.touches[idx].tipsw == false)
                        continue;

                    // Drawing stops for the frame if the full-screen window is gone or the
                    // graphics target is null, again without saving m_prevTouches.
                    if (m_SelsatiaDevice.m_FullScreen.IsDisposed)
                        return;

                    if (trackedTouchesGfx == null)
                        return;

                    if (zimage == 0)
                    {
                        // The color index is (ID - 1) mod 10, so ID 12 uses index 1 and shares its
                        // color with ID 2.
                        trackedTouchesGfxCopy.FillRectangle(
                            myColors[(m_Touches.touches[idx].ID - 1) % 10],
                            ximage,
                            yimage,
                            1,
                            1);
                    }
                    else
                    {
                        try
                        {
                            // The circle's bounding box is centered on the touch; a size of 6 at
                            // (100,50) gives the box (97,47,6,6).
                            Rectangle rect2 = new Rectangle(
                                ximage - zimage / 2,
                                yimage - zimage / 2,
                                zimage,
                                zimage);

                            trackedTouchesGfxCopy.FillEllipse(myColors[(m_Touches.touches[idx].ID - 1) % 10], rect2);
                        }
                        catch (Exception ps)
                        {
                            // A drawing exception keeps only its message and skips segment
                            // handling for this touch; the remaining touches are still processed.
                            es = ps;
                            mystring = es.Message;
                            continue;
                        }
                    }

                    // With m_DrawType at 0 or below, only dots are drawn and no points are
                    // recorded, so the stage check never sees new points.
                    if (m_DrawType <= 0)
                        continue;

                    // Matches this touch to the previous-frame slot with the same ID whose tip was
                    // still down; i indexes both m_prevTouches and line_head, so points go to the
                    // list of that earlier slot.
                    for (int i = 0; i < m_NbOfFingerTest; i++)
                    {
                        if (((m_prevTouches.touches[i].ID != m_Touches.touches[idx].ID) ||
                             (!m_prevTouches.touches[i].tipsw)))
                        {
                            continue;
                        }

                        int previmage;
                        // The previous position uses the same scaling and mirroring as the current
                        // one, so both ends of the segment share one coordinate space.
                        if (m_SelsatiaDevice.m_FullScreen.m_PressF1 == bTrue)
                        {
                            previmage = touchWindowWidth - (int)((double)m_prevTouches.touches[i].x * touchWindowWidth);
                        }
                        else
                        {
                            previmage = (int)((double)m_prevTouches.touches[i].x * touchWindowWidth);
                        }

                        int prevyimage;
                        if (m_SelsatiaDevice.m_FullScreen.m_PressF2 == bTrue)
                        {
                            prevyimage = touchWindowHeight - (int)((double)m_prevTouches.touches[i].y * touchWindowHeight);
                        }
                        else
                        {
                            prevyimage = (int)((double)m_prevTouches.touches[i].y * touchWindowHeight);
                        }

                        // The previous end uses the current thickness, so both ends of the
                        // segment's outline have the same width.
                        int prevzimage = zimage;

                        // Only a position that moved becomes a node, so a still finger adds
                        // nothing and m_pointcount counts actual movement points across all
                        // fingers.
                        if ((ximage != previmage) || (yimage != prevyimage))
                        {
                            tmp = (coordinate*)Module1.malloc((uint)sizeof(coordinate));

                            // On allocation failure the message is logged and the lists are
                            // released, line_head for test type 0 and the crossline chain for type
                            // 1, before the test is cancelled.
                            if (tmp == null)
                            {
                                m_Console += "Can not allocate a space for new point." + Environment.NewLine;
                                m_LogContent = "Can not allocate a space for new point." + Environment.NewLine;

                                if (m_TestType == 0)
                                {
                                    for (int ii = 0; ii < m_NbOfFingerTest; ii++)
                                    {
                                        coordinate* tmpnew_0;
                                        while (line_head[ii] != null)
                                        {
                                            tmpnew_0 = line_head[ii];
                                            line_head[ii] = tmpnew_0->next;
                                            Module1.free(tmpnew_0);
                                        }
                                    }
                                }
                                if (m_TestType == 1)
                                {
                                    while (crossline != null)
                                    {
                                        tmp1 = crossline;
                                        crossline = crossline->next;
                                        Module1.free(tmp1);
                                    }
                                }

                                m_flagDrawCancel = true;
                                return;
                            }

                            // The new node becomes the tail, so its next must be null for the
                            // walk-and-free loops to stop.
                            tmp->x = ximage;
                            tmp->y = yimage;
                            tmp->next = null;

                            // Appending walks from the head to the tail each time, so the cost of
                            // each append grows with the list's length.
                            tmp1 = line_head[i];
                            if (line_head[i] == null)
                            {
                                line_head[i] = tmp;
                            }
                            else
                            {
                                while (tmp1->next != null)
                                {
                                    tmp1 = tmp1->next;
                                }
                                tmp1->next = tmp;
                            }
                            m_pointcount++;
                        }

                        // A zero horizontal step is replaced by 1 to avoid dividing by zero; a
                        // purely vertical move then gives an angle near plus or minus half pi.
                        double lengthy = yimage - prevyimage;
                        double lengthx = ximage - previmage;
                        if (lengthx == 0)
                            lengthx = 1;
                        double radns = Math.Atan(lengthy / lengthx);

                        // Atan only returns values from minus half pi to half pi; adding pi for
                        // leftward moves gives the full direction, so dx -3 and dy 4 give -0.927 +
                        // 3.142 = 2.214 radians.
                        if (lengthx < 0)
                        {
                            radns = radns + Math.PI;
                        }

                        // The corners are offset by half the thickness along (sin, -cos), which is
                        // perpendicular to the direction; for a rightward move (angle 0) this one
                        // is (prevx, prevy - size/2).
                        PointF point22 = new PointF(
                            Convert.ToSingle(previmage) + Convert.ToSingle(prevzimage) / 2 * Convert.ToSingle(Math.Sin(radns)),
                            Convert.ToSingle(prevyimage) - Convert.ToSingle(prevzimage) / 2 * Convert.ToSingle(Math.Cos(radns)));

                        PointF point33 = new PointF(
                            Convert.ToSingle(ximage) + Convert.ToSingle(zimage) / 2 * Convert.ToSingle(Math.Sin(radns)),
                            Convert.ToSingle(yimage) - Convert.ToSingle(zimage) / 2 * Convert.ToSingle(Math.Cos(radns)));

                        PointF point44 = new PointF(
                            Convert.ToSingle(ximage) - Convert.ToSingle(zimage) / 2 * Convert.ToSingle(Math.Sin(radns)),
                            Convert.ToSingle(yimage) + Convert.ToSingle(zimage) / 2 * Convert.ToSingle(Math.Cos(radns)));

                        PointF point55 = new PointF(
                            Convert.ToSingle(previmage) - Convert.ToSingle(prevzimage) / 2 * Convert.ToSingle(Math.Sin(radns)),
                            Convert.ToSingle(prevyimage) + Convert.ToSingle(prevzimage) / 2 * Convert.ToSingle(Math.Cos(radns)));

                        // The order 22, 33, 44, 55 goes around the outline: one side at the
                        // previous end, then both corners at the current end, then back along the
                        // other side.
                        linePolygon = new PointF[4];
                        linePolygon[0] = point22;
                        linePolygon[1] = point33;
                        linePolygon[2] = point44;
                        linePolygon[3] = point55;

                        if (m_SelsatiaDevice.m_FullScreen.IsDisposed)
                            return;

                        if (trackedTouchesGfx == null)
                            return;

                        // Setting PaintThickness to 1 also makes the size computed above 0 for
                        // later touches in this frame and in later frames, so their dots become
                        // single pixels.
                        PaintThickness = 1;
                        {
                            // Antialiasing is off, and both ends are shifted by half a pixel so
                            // the one-pixel line falls on pixel centers.
                            trackedTouchesGfxCopy.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                            // The pen uses the same per-ID color as the dot and is disposed once
                            // the single DrawLine call finishes.
                            using (System.Drawing.Pen segmentPen = new Pen(myColors[(m_Touches.touches[idx].ID - 1) % 10], Convert.ToSingle(PaintThickness)))
                            trackedTouchesGfxCopy.DrawLine(
                                segmentPen,
                                Convert.ToSingle(previmage) + Convert.ToSingle(0.5),
                                Convert.ToSingle(prevyimage) + Convert.ToSingle(0.5),
                                Convert.ToSingle(ximage) + Convert.ToSingle(0.5),
                                Convert.ToSingle(yimage) + Convert.ToSingle(0.5));
                        }
                    }
                }
            }

            // Counts every pressed tip among the examined slots, including IDs that the drawing
            // loop skipped.
            realcount = 0;
            for (idx = 0; idx < m_NbOfFingerTest; idx++)
            {
                if (m_Touches.touches[idx].tipsw == true)
                {
                    realcount++;
                }
            }

            // m_MaxTouches is the peak number of fingers down at once during the current attempt;
            // each judgement below resets it to 0.
            if (realcount > m_MaxTouches)
            {
                m_MaxTouches = realcount;
            }

            // A stage is judged only when all fingers are up, the peak reached the required finger
            // count, and more than one point was recorded.
            if ((realcount == 0) && (m_MaxTouches >= m_NbOfFingerTest) && (m_pointcount > 1))
            {
                if (m_DrawTestStage == 0)
                {
                    // A return of -1 marks the drawing as outside the path area; any other value
                    // is taken as the next stage.
                    int my_retval = check_cloclwise_one_stage(line_head, m_DrawTestStage);

                    if (my_retval == -1)
                        m_CheckLineInArea = false;

                    // Any of the three conditions counts as a failed attempt, and all three are
                    // cleared again on retry.
                    if (m_OutOfPathFlag || m_AnyFingerRemoveFlag || !m_CheckLineInArea)
                    {
                        // Passing false redraws the current stage's frame for a failed attempt.
                        new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, false);

                        for (int ii = 0; ii < m_NbOfFingerTest; ii++)
                        {
                            coordinate* tmpboth;
                            while (line_head[ii] != null)
                            {
                                tmpboth = line_head[ii];
                                line_head[ii] = tmpboth->next;
                                Module1.free(tmpboth);
                            }
                        }

                        m_pointcount = 0;
                        // Failures are counted only when tolerance is enabled; when it is disabled
                        // the counter never rises here, so only a value that already exceeds the
                        // tolerance cancels the test.
                        if (m_UseFailureTolerance != 0)
                        {
                            m_SimpleDrawStageFailCnt++;
                        }

                        // The comparison is strict, so with a tolerance of 2 the third counted
                        // failure cancels the test.
                        if (m_SimpleDrawStageFailCnt > m_FailureTolerance)
                        {
                            m_flagDrawCancel = true;
                            return;
                        }
                        else
                        {
                            // A retry keeps the same stage but clears the per-attempt state so the
                            // next lift is judged afresh.
                            m_flagRetry = true;
                            m_MaxTouches = 0;
                            m_CheckLineInArea = true;
                            m_OutOfPathFlag = false;
                            m_AnyFingerRemoveFlag = false;
                            return;
                        }
                    }
                    else
                    {
                        // A pass frees the recorded lists before the stage advances, so the next
                        // stage starts with empty lists.
                        for (int ii = 0; ii < m_NbOfFingerTest; ii++)
                        {
                            coordinate* tmpboth0;
                            while (line_head[ii] != null)
                            {
                                tmpboth0 = line_head[ii];
                                line_head[ii] = tmpboth0->next;
                                Module1.free(tmpboth0);
                            }
                        }

                        m_pointcount = 0;
                        // A passed stage resets the failure count, as in the other variants.
                        m_DrawTestStage = my_retval;
                        // Stage 4 means every stage is done: the test is flagged as passed and the
                        // method returns without redrawing.
                        if (m_DrawTestStage == 4)
                        {
                            m_flagNext = true;
                            m_CrossPass = true;
                            m_CheckLineInArea = true;
                            m_MaxTouches = 0;
                            return;
                        }

                        m_SimpleDrawStageFailCnt = 0;
                        // Passing true draws the frame for the new stage, and m_DrawTestLineCnt
                        // counts each stage advanced this way.
                        new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, true);
                        m_DrawTestLineCnt++;
                        m_CheckLineInArea = true;
                        m_MaxTouches = 0;
                    }
                }
                else if (m_DrawTestStage == 1)
                {
                    // Stage 1 follows the same judge, fail or retry, and advance steps as stage 0.
                    int my_retval = check_cloclwise_one_stage(line_head, m_DrawTestStage);

                    if (my_retval == -1)
                        m_CheckLineInArea = false;

                    if (m_OutOfPathFlag || m_AnyFingerRemoveFlag || !m_CheckLineInArea)
                    {
                        new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, false);

                        for (int ii = 0; ii < m_NbOfFingerTest; ii++)
                        {
                            coordinate* tmpboth1;
                            while (line_head[ii] != null)
                            {
                                tmpboth1 = line_head[ii];
                                line_head[ii] = tmpboth1->next;
                                Module1.free(tmpboth1);
                            }
                        }

                        m_pointcount = 0;
                        if (m_UseFailureTolerance != 0)
                        {
                            m_SimpleDrawStageFailCnt++;
                        }

                        if (m_SimpleDrawStageFailCnt > m_FailureTolerance)
                        {
                            m_flagDrawCancel = true;
                            return;
                        }
                        else
                        {
                            m_flagRetry = true;
                            m_MaxTouches = 0;
                            m_CheckLineInArea = true;
                            m_OutOfPathFlag = false;
                            m_AnyFingerRemoveFlag = false;
                            return;
                        }
                    }
                    else
                    {
                        for (int ii = 0; ii < m_NbOfFingerTest; ii++)
                        {
                            coordinate* tmpboth2;
                            while (line_head[ii] != null)
                            {
                                tmpboth2 = line_head[ii];
                                line_head[ii] = tmpboth2->next;
                                Module1.free(tmpboth2);
                            }
                        }

                        m_pointcount = 0;
                        m_DrawTestStage = my_retval;
                        if (m_DrawTestStage == 4)
                        {
                            m_flagNext = true;
                            m_CrossPass = true;
                            m_CheckLineInArea = true;
                            m_MaxTouches = 0;
                            return;
                        }

                        m_SimpleDrawStageFailCnt = 0;
                        new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, true);
                        m_DrawTestLineCnt++;
                        m_CheckLineInArea = true;
                        m_MaxTouches = 0;
                    }
                }
                else if (m_DrawTestStage == 2)
                {
                    // Stage 2 is judged the same way; its failure branch sets the cancel or retry
                    // flags and then shares a single return.
                    int my_retval = check_cloclwise_one_stage(line_head, m_DrawTestStage);

                    if (my_retval == -1)
                        m_CheckLineInArea = false;

                    if (m_OutOfPathFlag || m_AnyFingerRemoveFlag || !m_CheckLineInArea)
                    {
                        new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, false);

                        for (int ii = 0; ii < m_NbOfFingerTest; ii++)
                        {
                            coordinate* tmpboth3;
                            while (line_head[ii] != null)
                            {
                                tmpboth3 = line_head[ii];
                                line_head[ii] = tmpboth3->next;
                                Module1.free(tmpboth3);
                            }
                        }

                        m_pointcount = 0;
                        if (m_UseFailureTolerance != 0)
                        {
                            m_SimpleDrawStageFailCnt++;
                        }

                        if (m_SimpleDrawStageFailCnt > m_FailureTolerance)
                        {
                            m_flagDrawCancel = true;
                        }
                        else
                        {
                            m_flagRetry = true;
                            m_MaxTouches = 0;
                            m_CheckLineInArea = true;
                            m_OutOfPathFlag = false;
                            m_AnyFingerRemoveFlag = false;
                        }

                        return;
                    }
                    else
                    {
                        for (int ii = 0; ii < m_NbOfFingerTest; ii++)
                        {
                            coordinate* tmpboth4;
                            while (line_head[ii] != null)
                            {
                                tmpboth4 = line_head[ii];
                                line_head[ii] = tmpboth4->next;
                                Module1.free(tmpboth4);
                            }
                        }

                        m_pointcount = 0;
                        m_DrawTestStage = my_retval;
                        if (m_DrawTestStage == 4)
                        {
                            m_flagNext = true;
                            m_CrossPass = true;
                            m_CheckLineInArea = true;
                            m_MaxTouches = 0;
                            return;
                        }

                        m_SimpleDrawStageFailCnt = 0;
                        new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, true);
                        m_DrawTestLineCnt++;
                        m_CheckLineInArea = true;
                        m_MaxTouches = 0;
                    }
                }
                else if (m_DrawTestStage == 3)
                {
                    // Stage 3 is the last stage; a failure is handled like the others and ends
                    // with a shared return.
                    int my_retval = check_cloclwise_one_stage(line_head, m_DrawTestStage);

                    if (my_retval == -1)
                        m_CheckLineInArea = false;

                    if (m_OutOfPathFlag || m_AnyFingerRemoveFlag || !m_CheckLineInArea)
                    {
                        new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, false);

                        for (int ii = 0; ii < m_NbOfFingerTest; ii++)
                        {
                            coordinate* tmpboth5;
                            while (line_head[ii] != null)
                            {
                                tmpboth5 = line_head[ii];
                                line_head[ii] = tmpboth5->next;
                                Module1.free(tmpboth5);
                            }
                        }

                        m_pointcount = 0;
                        if (m_UseFailureTolerance != 0)
                        {
                            m_SimpleDrawStageFailCnt++;
                        }

                        if (m_SimpleDrawStageFailCnt > m_FailureTolerance)
                        {
                            m_flagDrawCancel = true;
                        }
                        else
                        {
                            m_flagRetry = true;
                            m_MaxTouches = 0;
                            m_CheckLineInArea = true;
                            m_OutOfPathFlag = false;
                            m_AnyFingerRemoveFlag = false;
                        }

                        return;
                    }
                    else
                    {
                        for (int ii = 0; ii < m_NbOfFingerTest; ii++)
                        {
                            coordinate* tmpboth6;
                            while (line_head[ii] != null)
                            {
                                tmpboth6 = line_head[ii];
                                line_head[ii] = tmpboth6->next;
                                Module1.free(tmpboth6);
                            }
                        }

                        // A pass at stage 3 completes the test whatever stage number the check
                        // returned, and the failure count is reset.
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
            else if ((realcount == 0) && (m_MaxTouches < m_NbOfFingerTest) && (m_pointcount > 1))
            {
                // A lift with enough points but fewer fingers than required is a failure, handled
                // with the same tolerance rules as a failed path check.
                new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, false);

                for (int ii = 0; ii < m_NbOfFingerTest; ii++)
                {
                    coordinate* tmpboth7;
                    while (line_head[ii] != null)
                    {
                        tmpboth7 = line_head[ii];
                        line_head[ii] = tmpboth7->next;
                        Module1.free(tmpboth7);
                    }
                }

                m_pointcount = 0;
                if (m_UseFailureTolerance != 0)
                {
                    m_SimpleDrawStageFailCnt++;
                }

                if (m_SimpleDrawStageFailCnt > m_FailureTolerance)
                {
                    m_flagDrawCancel = true;
                    return;
                }
                else
                {
                    m_flagRetry = true;
                    m_MaxTouches = 0;
                    m_CheckLineInArea = true;
                    m_OutOfPathFlag = false;
                    m_AnyFingerRemoveFlag = false;
                    return;
                }
            }

            // Reached only on frames without a failing or finishing judgement, including a passed
            // stage that is not the last; the stored touches become the starting points of the
            // next frame's segments.
            m_prevTouches.Assign(m_Touches);

            // m_FingerCount keeps the highest finger count seen in any frame and is never lowered
            // here.
            if (realcount > m_FingerCount)
            {
                m_FingerCount = realcount;
            }
        }
    }
}
