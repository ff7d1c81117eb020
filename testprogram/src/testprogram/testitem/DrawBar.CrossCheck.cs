/*
 * Runs a touch test in which the user traces lines with several fingers on a full-screen form.
 * open_touches reopens or recreates that form, points both graphics fields at its drawing surface,
 * records the window size and draws the starting pattern chosen by m_SubType; close_touches closes
 * the form. show_graph_of_frame_with_cross_test paints a target pattern whose insets are scaled
 * from m_PathWidth. new_update_touches_cross_check_only handles one batch of touches per call: it
 * maps touches to window pixels, paints them, appends moved points to per-finger linked lists in
 * line_head, and once every finger has lifted it judges the current stage. That judgement moves
 * m_DrawTestStage from 0 to 1 to 2, or counts a failure and sets m_flagRetry or m_flagDrawCancel,
 * using state kept across calls in m_MaxTouches, m_pointcount, m_prevTouches and the flag fields.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace testprogram.testitem
{
    public partial class DrawBar : TestItem
    {
        /// <summary>
        /// TestType 0 fills four blue triangles, and the unfilled gaps between them form two
        /// crossing diagonal bands. TestType 1 fills a rectangle inset by (x1, y1) from every
        /// window edge. Both also outline a white x1-by-y1 box in the top-left corner, and any
        /// other TestType draws nothing. Drawing goes to trackedTouchesGfx, so touchWindowWidth and
        /// touchWindowHeight must already be set, as open_touches does.
        /// </summary>
        public void show_graph_of_frame_with_cross_test(int TestType)
        {
            int x1, y1;
            unsafe
            {
                Pen pen;
                Pen penWhite;

                Point[] photo_pentagon;
                Point[] photo_pentagon1;
                Point[] photo_pentagon2;
                Point[] photo_pentagon3;
                Point[] photo_diamond;
                Brush myBrush;

                double m0;
                double m1;
                double m2;
                double m3;

                double b0;
                double b1;
                double b2;
                double b3;

                int tempx01, tempy01;
                int tempx12, tempy12;
                int tempx23, tempy23;
                int tempx30, tempy30;

                int sx, sy;

                Font drawFont;
                StringFormat drawFormat;
                Brush strokeBrush;

                pen = null;
                penWhite = null;
                myBrush = null;
                drawFont = null;
                drawFormat = null;
                strokeBrush = null;
                photo_diamond = null;
                photo_pentagon3 = null;
                photo_pentagon2 = null;
                photo_pentagon1 = null;
                photo_pentagon = null;

                // The inset is m_PathWidth times a fixed factor, scaled by how the window size
                // compares with the maximum resolution, then truncated. Example: m_PathWidth 10
                // with the window at full resolution gives 37.795, so x1 = 37.
                x1 = (int)(m_PathWidth * 3.779527559055 * (touchWindowWidth / (double)m_MaxResolutionWidth));
                y1 = (int)(m_PathWidth * 3.779527559055 * (touchWindowHeight / (double)m_MaxResolutionHeight));

                // These are the window corners moved inward by (x1, y1): top-left, top-right,
                // bottom-left and bottom-right, in that order.
                Point p0 = new Point(x1, y1);
                Point p1 = new Point(touchWindowWidth - x1, y1);
                Point p2 = new Point(x1, touchWindowHeight - y1);
                Point p3 = new Point(touchWindowWidth - x1, touchWindowHeight - y1);

                // Each corner gets two points. One sits on the side edge 2*y1 from the top or
                // bottom, and the other sits on the top or bottom edge 2*x1 from the side. The
                // eight points anchor the diagonal lines and the triangles below.
                Point ps0 = new Point(x1, y1 * 2);
                Point ps1 = new Point(x1 * 2, y1);

                Point ps2 = new Point(touchWindowWidth - x1, y1 * 2);
                Point ps3 = new Point(touchWindowWidth - x1 * 2, y1);

                Point ps4 = new Point(x1, touchWindowHeight - y1 * 2);
                Point ps5 = new Point(x1 * 2, touchWindowHeight - y1);

                Point ps6 = new Point(touchWindowWidth - x1 * 2, touchWindowHeight - y1);
                Point ps7 = new Point(touchWindowWidth - x1, touchWindowHeight - y1 * 2);

                // 直線 ps0 - ps6
                m0 = (ps0.Y - ps6.Y) / (double)(ps0.X - ps6.X);
                b0 = ps0.Y - m0 * ps0.X;

                // 直線 ps1 - ps7
                m1 = (ps1.Y - ps7.Y) / (double)(ps1.X - ps7.X);
                b1 = ps1.Y - m1 * ps1.X;

                // 直線 ps3 - ps4
                m2 = (ps3.Y - ps4.Y) / (double)(ps3.X - ps4.X);
                b2 = ps3.Y - m2 * ps3.X;

                // 直線 ps2 - ps5
                m3 = (ps2.Y - ps5.Y) / (double)(ps2.X - ps5.X);
                b3 = ps2.Y - m3 * ps2.X;

                // 各直線交點
                tempx01 = (int)((-(b1 - b2)) / (m1 - m2));
                tempy01 = (int)(m1 * tempx01 + b1);

                tempx12 = (int)((-(b0 - b2)) / (m0 - m2));
                tempy12 = (int)(m0 * tempx12 + b0);

                tempx23 = (int)((-(b0 - b3)) / (m0 - m3));
                tempy23 = (int)(m0 * tempx23 + b0);

                tempx30 = (int)((-(b1 - b3)) / (m1 - m3));
                tempy30 = (int)(m1 * tempx30 + b1);

                // The corner marker box below is x1 by y1, and the font size is derived from sx.
                sx = x1;
                sy = y1;

                Point t0 = new Point(tempx01, tempy01);
                Point t1 = new Point(tempx12, tempy12);
                Point t2 = new Point(tempx23, tempy23);
                Point t3 = new Point(tempx30, tempy30);

                // pen, drawFont, drawFormat and strokeBrush are created here and disposed at the
                // end. myBrush refers to the shared Brushes.Blue, so it is not disposed.
                pen = new Pen(Color.RoyalBlue, 3);
                penWhite = new Pen(Color.White, 3);
                myBrush = Brushes.Blue;
                drawFont = new Font("Arial", sx * 2 / 3);

                drawFormat = new StringFormat();
                drawFormat.Alignment = StringAlignment.Center;
                drawFormat.LineAlignment = StringAlignment.Center;
                strokeBrush = new SolidBrush(Color.White);

                if (TestType == 0)
                {
                    // The top wedge has its base between ps1 and ps3 on the top edge and its apex
                    // at t0 just above the centre. The next three triangles form the right, bottom
                    // and left wedges in the same way.
                    photo_pentagon = new Point[3];
                    photo_pentagon[0] = ps1;
                    photo_pentagon[1] = ps3;
                    photo_pentagon[2] = t0;
                    trackedTouchesGfx.FillPolygon(myBrush, photo_pentagon);

                    photo_pentagon1 = new Point[3];
                    photo_pentagon1[0] = ps2;
                    photo_pentagon1[1] = ps7;
                    photo_pentagon1[2] = t3;
                    trackedTouchesGfx.FillPolygon(myBrush, photo_pentagon1);

                    photo_pentagon2 = new Point[3];
                    photo_pentagon2[0] = ps6;
                    photo_pentagon2[1] = ps5;
                    photo_pentagon2[2] = t2;
                    trackedTouchesGfx.FillPolygon(myBrush, photo_pentagon2);

                    photo_pentagon3 = new Point[3];
                    photo_pentagon3[0] = ps4;
                    photo_pentagon3[1] = ps0;
                    photo_pentagon3[2] = t1;
                    trackedTouchesGfx.FillPolygon(myBrush, photo_pentagon3);

                    // These four lines trace a box from (5,5) to (sx-5, sy-5) with the white pen:
                    // the top-left corner marker.
                    trackedTouchesGfx.DrawLine(penWhite, 5, 5, sx - 5, 5);
                    trackedTouchesGfx.DrawLine(penWhite, sx - 5, 5, sx - 5, sy - 5);
                    trackedTouchesGfx.DrawLine(penWhite, sx - 5, sy - 5, 5, sy - 5);
                    trackedTouchesGfx.DrawLine(penWhite, 5, sy - 5, 5, 5);

                    photo_pentagon = null;//Delete the pentagons
                    photo_pentagon1 = null;
                    photo_pentagon2 = null;
                    photo_pentagon3 = null;
                }
                else if (TestType == 1)
                {
                    // The points are listed as top-left, top-right, bottom-right, bottom-left so
                    // that the outline goes around the shape instead of crossing itself. Listing
                    // p2 before p3 would fill two triangles meeting at the centre.
                    photo_diamond = new Point[4];
                    photo_diamond[0] = p0;
                    photo_diamond[1] = p1;
                    photo_diamond[2] = p3;
                    photo_diamond[3] = p2;
                    trackedTouchesGfx.FillPolygon(myBrush, photo_diamond);

                    trackedTouchesGfx.DrawLine(penWhite, 5, 5, sx - 5, 5);
                    trackedTouchesGfx.DrawLine(penWhite, sx - 5, 5, sx - 5, sy - 5);
                    trackedTouchesGfx.DrawLine(penWhite, sx - 5, sy - 5, 5, sy - 5);
                    trackedTouchesGfx.DrawLine(penWhite, 5, sy - 5, 5, 5);
                }
                // myBrush is left out because it refers to the shared system brush.
                pen.Dispose(); penWhite.Dispose(); drawFont.Dispose(); drawFormat.Dispose(); strokeBrush.Dispose();
            }
        }

        /// <summary>
        /// Each call reads the device's current touches once and does four things. It draws the
        /// countdown when timed mode is on. It paints each tip-down touch and records moved points
        /// into heads[j]. It counts how many tips are down. When all tips have lifted, it decides
        /// whether the current stage passed. Returns set m_flagDrawCancel or m_flagRetry, or just
        /// stop drawing when the form is gone.
        /// </summary>
        public unsafe void new_update_touches_cross_check_only(Panel BarTouches)
        {
            bool bZ_flip_screen = true;

            coordinate* p;
            coordinate* q; // for memory deallocate
            coordinate* tempPoint; // for linked list function
            coordinate** heads; // 各手指的線段串列

            int j;
            double m;
            double dx;

            Point[] bx1;
            int tempx, tempy;
            int tempWidth;

            int k, left;

            coordinate* temp;

            PointF[] bx;

            StringFormat stringFormat;
            int countdown_number;

            coordinate* lp;

            Exception err;

            Brush winnerBrush;
            Font drawFont;

            PointF bxp1;
            PointF bxp2;
            PointF bxp3;
            PointF bxp4;

            double rad;

            Rectangle rect;
            RectangleF rectF1;
            RectangleF rectF2;
            int countInt;

            long timeFirstTemp;

            Brush br_Blue;
            Pen pen_White;
            Pen pen;
            Brush br_Black;
            Brush br_GreenYellow;

            pen_White = null;
            drawFont = null;
            stringFormat = null;
            winnerBrush = null;
            br_GreenYellow = null;
            br_Black = null;
            bx1 = null;
            pen = null;
            br_Blue = null;
            err = null;
            bx = null;

            // heads aliases line_head: one linked list of recorded points per finger slot, up to
            // m_NbOfFingerTest slots. Nodes come from Module1.malloc and every removal below hands
            // them back through Module1.free.
            heads = line_head;

            Module1.ConsoleShow("DrawBar::update_touches_cross_check_only()");

            pen_White = new Pen(Color.White, 3);
            drawFont = new Font("Arial", m_horizontalPathWidth / 4);
            stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Center;
            stringFormat.LineAlignment = StringAlignment.Center;
            winnerBrush = new SolidBrush(Color.White);
            br_Blue = Brushes.Blue;
            br_Black = Brushes.Black;
            br_GreenYellow = Brushes.GreenYellow;

            // 畫面上倒數計時顯示及結束測試
            if (m_UseTestTime == 1)
            {
                // Remaining time is m_TestTime minus the time elapsed since m_IniTime. Example:
                // m_TestTime 30, m_IniTime 1000 and a current value of 1012 leave 18.
                // Convert.ToInt32 throws if the difference exceeds the int range.
                timeFirstTemp = Module1.time(0); //目前電腦時間
                countInt = System.Convert.ToInt32(timeFirstTemp - m_IniTime);
                countdown_number = m_TestTime - countInt;

                // m_tempCountDownTime holds the last number drawn, so the digit is redrawn only
                // when the value changes, not on every call.
                if (countdown_number != m_tempCountDownTime)
                {
                    // The 160x160 square is centred horizontally at a quarter of the window
                    // height; for 1000x600 it spans x 420..580 and y 70..230. It is painted blue
                    // only for m_TestType 2, which erases the previous digit before the new one is
                    // drawn.
                    bx1 = new Point[4];
                    bx1[0] = new Point(touchWindowWidth / 2 - 80, touchWindowHeight / 4 - 80);
                    bx1[1] = new Point(touchWindowWidth / 2 - 80 + 160, touchWindowHeight / 4 - 80);
                    bx1[2] = new Point(touchWindowWidth / 2 - 80 + 160, touchWindowHeight / 4 - 80 + 160);
                    bx1[3] = new Point(touchWindowWidth / 2 - 80, touchWindowHeight / 4 - 80 + 160);

                    if (m_TestType == 2)
                    {
                        trackedTouchesGfxCopy.FillPolygon(br_Blue, bx1);
                    }

                    // 這個就是 Test with new graphics display pattern 中顯示出來的倒數計秒數
                    rectF2 = new RectangleF(touchWindowWidth / 2 - 80, touchWindowHeight / 4 - 80, 160, 160);
                    rectF1 = new RectangleF(touchWindowWidth / 2 - 80, touchWindowHeight / 4 - 80, 160, 160);

                    trackedTouchesGfxCopy.DrawString(System.Convert.ToString(countdown_number), drawFont, winnerBrush, rectF1, stringFormat);
                    m_tempCountDownTime = countdown_number;
                    // When time runs out, the stage counters reset and the stage-0 frame is
                    // redrawn. The timer restarts from now, and all recorded finger lines are
                    // freed. With m_CountdownAndShowFail equal to 1, the call then cancels and
                    // returns before any touches are read.
                    if (m_tempCountDownTime <= 0)
                    {
                        m_DrawTestStage = 0;
                        m_CheckLineInArea = true;
                        m_pointcount = 0;
                        m_MaxTouches = 0;
                        m_SimpleDrawStageFailCnt = 0;

                        new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, true);

                        m_IniTime = Module1.time(0);

                        for (k = 0; k < m_NbOfFingerTest; k++)
                        {
                            while (heads[k] != null)
                            {
                                temp = heads[k];
                                heads[k] = temp->next;
                                Module1.free(temp);
                            }
                        }

                        if (m_CountdownAndShowFail == 1)
                        {
                            bx1 = null;
                            m_flagDrawCancel = true;
                            return;
                        }
                    }

                    bx1 = null;
                }
            }

            // When ControllerGetTouches reports false, nothing below runs, including the update of
            // m_prevTouches. The next call then still compares against the older touches.
            if (m_SelsatiaDevice.ControllerGetTouches(m_Touches))
            {
                // Painting needs at least one touch. The lift check after this block runs even
                // when nTotal is 0, which is how "all fingers lifted" is detected.
                if (m_Touches.nTotal != 0)
                {
                    pen = new Pen(Color.RoyalBlue, 3);
                    pen_White = new Pen(Color.White, 3);

                    br_Blue = Brushes.Blue;
                    Brush br_Green = Brushes.Green;
                    Brush br_Red = Brushes.Red;

                    // idx, ximage, yimage, zimage and realcount are not declared in this method,
                    // so they are class members and keep their values between calls.
                    for (idx = 0; idx < m_NbOfFingerTest; idx++)
                    {
                        // Only IDs 1 to 20 are used. The colour index is (ID-1) % 10, so IDs 1 and
                        // 11 share myColors[0].
                        if (m_Touches.touches[idx].ID == 0 || m_Touches.touches[idx].ID > 20)
                            continue;

                        // zimage is the dot diameter in pixels. A thickness of 1 maps to 0, which
                        // selects the single-pixel branch below.
                        if (PaintThickness == 1)
                            zimage = 0; // 若使用者選最小號時，則越低限度朝向0。
                        else
                            zimage = PaintThickness;

                        // Touch coordinates are fractions of the window. Example: x = 0.25 with a
                        // width of 1000 gives 250, or 750 when m_PressF1 equals true and the axis
                        // is mirrored.
                        if (m_SelsatiaDevice.m_FullScreen.m_PressF1 == bZ_flip_screen)// 翻y軸
                        {
                            ximage = touchWindowWidth - (int)((double)m_Touches.touches[idx].x * touchWindowWidth);
                        }
                        else
                        {
                            ximage = (int)((double)m_Touches.touches[idx].x * touchWindowWidth);
                        }

                        if (m_SelsatiaDevice.m_FullScreen.m_PressF2 == bZ_flip_screen)// 翻x軸
                        {
                            yimage = touchWindowHeight - (int)((double)m_Touches.touches[idx].y * touchWindowHeight);
                        }
                        else
                        {
                            yimage = (int)((double)m_Touches.touches[idx].y * touchWindowHeight);
                        }

                        // Only touches with the tip down are painted or recorded; hovering touches
                        // still take part in the count below.
                        if (m_Touches.touches[idx].tipsw == true)
                        {
                            if (m_TestType == 2)
                            {

                                // In type 2, a point passes when its y lies between the values
                                // get_y_value_in_equation returns for the pair
                                // (m_a1,m_b1)/(m_a2,m_b2), or between the values for
                                // (m_a4,m_b4)/(m_a3,m_b3). Once m_OutOfPathFlag is set, it stays
                                // set until a failure branch resets it, so one stray point fails
                                // the whole stage.
                                if (((yimage <= get_y_value_in_equation(m_a1, m_b1, ximage)) && (yimage >= get_y_value_in_equation(m_a2, m_b2, ximage))) || ((yimage <= get_y_value_in_equation(m_a4, m_b4, ximage)) && (yimage >= get_y_value_in_equation(m_a3, m_b3, ximage))))
                                {
                                    //pass
                                }
                                else
                                {
                                    m_OutOfPathFlag = true;
                                }
                            }

                            // When the form has been disposed or the graphics object is gone, the
                            // call stops here without recording points or updating m_prevTouches.
                            if (m_SelsatiaDevice.m_FullScreen.IsDisposed == true || trackedTouchesGfx == null)
                            {
                                return;
                            }
                            else
                            {
                                // 塗上特定的顏色
                                if (zimage == 0)
                                {
                                    trackedTouchesGfxCopy.FillRectangle(myColors[(m_Touches.touches[idx].ID - 1) % 10], ximage, yimage, 1, 1);
                                }
                                else
                                {
                                    try
                                    {
                                        // The square is centred on the touch. Example: zimage 5 at
                                        // (100,100) gives a box from (98,98) of size 5, because
                                        // 5/2 truncates to 2.
                                        rect = new Rectangle(ximage - zimage / 2, yimage - zimage / 2, zimage, zimage);
                                        trackedTouchesGfxCopy.FillEllipse(myColors[(m_Touches.touches[idx].ID - 1) % 10], rect);
                                    }
                                    catch (Exception e1)
                                    {
                                        // A drawing error skips the rest of this touch, so no
                                        // point is recorded for it in this call.
                                        err = e1;
                                        string strBuf3 = err.Message;
                                        continue;
                                    }
                                }

                                // Segment recording and line drawing happen only when m_DrawType
                                // is above 0.
                                if (m_DrawType > 0)
                                {
                                    // The previous frame is searched for a tip-down touch with the
                                    // same ID. The list used is heads[j], so a finger's points go
                                    // into the slot it held in the previous frame, not necessarily
                                    // slot idx.
                                    for (j = 0; j < m_NbOfFingerTest; j++)
                                    {
                                        // 要跟前一次比較是否為同一手指
                                        if (m_prevTouches.touches[j].ID == m_Touches.touches[idx].ID && m_prevTouches.touches[j].tipsw == bZ_flip_screen)
                                        {
                                            if (m_SelsatiaDevice.m_FullScreen.m_PressF1 == bZ_flip_screen)// 翻y軸
                                            {
                                                // The previous position is mapped with the same
                                                // flips as the current one, so the segment's two
                                                // ends share one coordinate system.
                                                tempx = touchWindowWidth - (int)((double)m_prevTouches.touches[j].x * touchWindowWidth);
                                            }
                                            else
                                            {
                                                tempx = (int)((double)m_prevTouches.touches[j].x * touchWindowWidth);
                                            }

                                            if (m_SelsatiaDevice.m_FullScreen.m_PressF2 == bZ_flip_screen)// 翻x軸
                                            {
                                                tempy = touchWindowHeight - (int)((double)m_prevTouches.touches[j].y * touchWindowHeight);
                                            }
                                            else
                                            {
                                                tempy = (int)((double)m_prevTouches.touches[j].y * touchWindowHeight);
                                            }

                                            // tempWidth is the half-width source for the start
                                            // corners and zimage for the end corners; both equal
                                            // zimage here.
                                            tempWidth = zimage;

                                            // 座標有變動才記錄新點-------------------------------
                                            if (ximage != tempx || yimage != tempy)
                                            {
                                                // If allocation fails, the message is logged and the
                                                // lists that belong to the current test type are
                                                // freed: the per-finger lists for m_TestType 0, or
                                                // crossline for m_TestType 1. The test is then
                                                // cancelled.
                                                p = (coordinate*)Module1.malloc((uint)sizeof(coordinate));

                                                if (p == null)
                                                {
                                                    m_Console += "Can not allocate a space for new point." + System.Environment.NewLine;
                                                    m_LogContent = "Can not allocate a space for new point." + System.Environment.NewLine;

                                                    if (m_TestType == 0)
                                                    {
                                                        for (k = 0; k < m_NbOfFingerTest; k++)
                                                        {
                                                            while (heads[k] != null)
                                                            {
                                                                q = heads[k];
                                                                heads[k] = q->next;
                                                                Module1.free(q);
                                                            }
                                                        }
                                                    }

                                                    if (m_TestType == 1)
                                                    {
                                                        while (crossline != null)
                                                        {
                                                            q = crossline;
                                                            crossline = q->next;
                                                            Module1.free(q);
                                                        }
                                                    }

                                                    m_flagDrawCancel = true;

                                                    return;
                                                }

                                                p->x = ximage;
                                                p->y = yimage;
                                                p->next = null;

                                                // The new node is appended at the tail, which is
                                                // found by walking the whole list, so points keep
                                                // drawing order: the head is the first point and the
                                                // tail is the latest.
                                                tempPoint = heads[j];

                                                if (heads[j] == null)
                                                {
                                                    heads[j] = p;
                                                }
                                                else
                                                {
                                                    while (tempPoint->next != null)
                                                    {
                                                        tempPoint = tempPoint->next;
                                                    }

                                                    tempPoint->next = p;
                                                }

                                                m_pointcount = m_pointcount + 1;
                                            }

                                            // 角度 θ 公式
                                            m = yimage - tempy;
                                            dx = ximage - tempx;

                                            if (dx == 0)
                                                dx = 1;

                                            rad = System.Math.Atan(m / dx);

                                            if (dx < 0)
                                                rad += System.Math.PI;

                                            // 爲了美觀，sample 一個中空的長方形
                                            // 取得第一個四角形
                                            bxp1 = new System.Drawing.PointF(
                                            System.Convert.ToSingle(tempx) + System.Convert.ToSingle(tempWidth) / 2.0f * System.Convert.ToSingle(System.Math.Sin(rad)),
                                            System.Convert.ToSingle(tempy) - System.Convert.ToSingle(tempWidth) / 2.0f * System.Convert.ToSingle(System.Math.Cos(rad))
                                            );

                                            // 取得第二個四角形
                                            bxp2 = new System.Drawing.PointF(
                                            System.Convert.ToSingle(ximage) + System.Convert.ToSingle(zimage) / 2.0f * System.Convert.ToSingle(System.Math.Sin(rad)),
                                            System.Convert.ToSingle(yimage) - System.Convert.ToSingle(zimage) / 2.0f * System.Convert.ToSingle(System.Math.Cos(rad))
                                            );

                                            // 取得第三個四角形
                                            bxp3 = new System.Drawing.PointF(
                                            System.Convert.ToSingle(ximage) - System.Convert.ToSingle(zimage) / 2.0f * System.Convert.ToSingle(System.Math.Sin(rad)),
                                            System.Convert.ToSingle(yimage) + System.Convert.ToSingle(zimage) / 2.0f * System.Convert.ToSingle(System.Math.Cos(rad))
                                            );

                                            // 取得第四個四角形
                                            bxp4 = new System.Drawing.PointF(
                                            System.Convert.ToSingle(tempx) - System.Convert.ToSingle(tempWidth) / 2.0f * System.Convert.ToSingle(System.Math.Sin(rad)),
                                            System.Convert.ToSingle(tempy) + System.Convert.ToSingle(tempWidth) / 2.0f * System.Convert.ToSingle(System.Math.Cos(rad))
                                            );

                                            bx = new PointF[4];
                                            bx[0] = bxp1;
                                            bx[1] = bxp2;
                                            bx[2] = bxp3;
                                            bx[3] = bxp4;

                                            if (m_SelsatiaDevice.m_FullScreen.IsDisposed == true || trackedTouchesGfx == null)
                                            {
                                                return;
                                            }
                                            else
                                            {
                                                // Setting PaintThickness to 1 also changes later
                                                // calls: zimage becomes 0 and dots are drawn as
                                                // single pixels. With smoothing off, the 0.5 offsets
                                                // put both ends on pixel centres.
                                                PaintThickness = 1;
                                                trackedTouchesGfxCopy.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

                                                using (System.Drawing.Pen segmentPen = new Pen(myColors[(m_Touches.touches[idx].ID - 1) % 10], (System.Convert.ToSingle(PaintThickness))))
                                                trackedTouchesGfxCopy.DrawLine(segmentPen,
                                                    (System.Convert.ToSingle(tempx) + 0.5f), (System.Convert.ToSingle(tempy) + 0.5f), (System.Convert.ToSingle(ximage) + 0.5f), (System.Convert.ToSingle(yimage) + 0.5f));
                                            }

                                        }
                                    }// end for (j = 0; j < m_NbOfFingerTest; j++)
                                }// end if (m_DrawType > 0)
                            }
                            //-----------------------------------------------------------------------------------------------
                        } // end if (m_Touches.touches[idx].tipsw == true)
                    }
                }

                // realcount counts tip-down slots among the first m_NbOfFingerTest, whatever their
                // ID, including slots skipped above for their ID.
                realcount = 0;
                for (idx = 0; idx < m_NbOfFingerTest; idx++)
                {
                    // 計算感應到的點數
                    if (m_Touches.touches[idx].tipsw == bZ_flip_screen)
                    {
                        realcount++;
                    }
                }// end for (idx = 0; idx < m_NbOfFingerTest; idx++)

                // m_MaxTouches is the peak number of fingers down at once during the current
                // attempt; each stage change and each retry resets it to 0.
                if (realcount > m_MaxTouches)
                {
                    m_MaxTouches = realcount;//紀錄最高峰值點數
                }

                // Dropping below the peak means some finger has lifted. Each finger's line is then
                // checked once with CheckFirstPointLastPoint, and any failure sets
                // m_AnyFingerRemoveFlag, which later fails the stage. While the flag is already
                // set, the check is skipped.
                if (realcount < m_MaxTouches)
                {
                    if (!m_AnyFingerRemoveFlag)
                    {
                        for (left = 0; left < m_NbOfFingerTest; left++)
                        {
                            if (!CheckFirstPointLastPoint((int)m_SubType, m_TestType, left, m_DrawTestStage))
                            {

                                m_AnyFingerRemoveFlag = true;
                            }
                        }
                    }
                }

                // A stage is judged only when every finger is up, the peak reached the required
                // finger count, and more than one point was recorded. Otherwise nothing is judged
                // and drawing continues.
                if (realcount == 0 && m_MaxTouches >= m_NbOfFingerTest && m_pointcount > 1)
                {
                    // 若 m_DrawTestStage 等於 0 --> 第一條線完成-----------
                    if (m_DrawTestStage == 0)
                    {
                        // Every finger's line must pass the first-and-last-point check for this
                        // stage; a single failure clears m_CheckLineInArea.
                        for (left = 0; left < m_NbOfFingerTest; left++)
                        {
                            if (!CheckFirstPointLastPoint((int)m_SubType, m_TestType, left, m_DrawTestStage))
                            {

                                m_CheckLineInArea = false;
                            }
                        }

                        // On failure, the frame is redrawn with false and all recorded lines are
                        // freed. Failures are counted only when m_UseFailureTolerance is non-zero.
                        // Example: with m_FailureTolerance 2, the third failure makes the count 3
                        // > 2 and cancels the test; earlier failures set m_flagRetry and clear the
                        // per-attempt flags.
                        if (m_OutOfPathFlag == true || m_AnyFingerRemoveFlag == true || m_CheckLineInArea == false)
                        {
                            new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, false);

                            for (k = 0; k < m_NbOfFingerTest; k++)
                            {
                                while (heads[k] != null)
                                {
                                    temp = heads[k];
                                    heads[k] = temp->next;
                                    Module1.free(temp);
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

                            m_flagRetry = true;
                            m_MaxTouches = 0;
                            m_CheckLineInArea = true;
                            m_OutOfPathFlag = false;
                            m_AnyFingerRemoveFlag = false;
                            return;
                        }

                        // On success, the lines are freed and the fail count is cleared. The stage
                        // moves to 1, so the frame is redrawn for the second line and
                        // m_DrawTestLineCnt goes up.
                        for (k = 0; k < m_NbOfFingerTest; k++)
                        {
                            while (heads[k] != null)
                            {
                                temp = heads[k];
                                heads[k] = temp->next;
                                Module1.free(temp);
                            }
                        }

                        m_pointcount = 0;
                        m_SimpleDrawStageFailCnt = 0;

                        m_DrawTestStage = 1;

                        new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, true);
                        m_DrawTestLineCnt++;
                        m_CheckLineInArea = true;
                        m_MaxTouches = 0;
                    }
                    // 若 m_DrawTestStage 等於 1 --> 第二條線完成-----------------
                    else if (m_DrawTestStage == 1)
                    {
                        // Stage 1 uses the same check and failure handling as stage 0. A pass
                        // moves to stage 2 and sets m_flagNext and m_CrossPass without redrawing.
                        // In stage 2, neither branch matches, so later lifts are not judged.
                        for (left = 0; left < m_NbOfFingerTest; left++)
                        {
                            if (!CheckFirstPointLastPoint((int)m_SubType, m_TestType, left, m_DrawTestStage))
                            {

                                m_CheckLineInArea = false;
                            }
                        }

                        if (m_OutOfPathFlag == true || m_AnyFingerRemoveFlag == true || m_CheckLineInArea == false)
                        {
                            new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, false);

                            for (k = 0; k < m_NbOfFingerTest; k++)
                            {
                                while (heads[k] != null)
                                {
                                    temp = heads[k];
                                    heads[k] = temp->next;
                                    Module1.free(temp);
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

                            m_flagRetry = true;
                            m_MaxTouches = 0;
                            m_CheckLineInArea = true;
                            m_OutOfPathFlag = false;
                            m_AnyFingerRemoveFlag = false;
                            return;
                        }

                        for (k = 0; k < m_NbOfFingerTest; k++)
                        {
                            while (heads[k] != null)
                            {
                                temp = heads[k];
                                heads[k] = temp->next;
                                Module1.free(temp);
                            }
                        }

                        m_pointcount = 0;
                        m_SimpleDrawStageFailCnt = 0;

                        m_DrawTestStage = 2;
                        m_DrawTestLineCnt++;
                        m_flagNext = true;
                        m_CrossPass = true;
                        m_CheckLineInArea = true;
                        m_MaxTouches = 0;
                    }
                }
                else if (realcount == 0 && m_MaxTouches < m_NbOfFingerTest && m_pointcount > 1)
                {
                    // Every finger lifted before the required number were ever down together, so
                    // the attempt fails the same way as a failed stage check.
                    new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, false);

                    for (k = 0; k < m_NbOfFingerTest; k++)
                    {
                        while (heads[k] != null)
                        {
                            lp = heads[k];
                            heads[k] = lp->next;
                            Module1.free(lp);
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

                    m_flagRetry = true;
                    m_MaxTouches = 0;
                    m_CheckLineInArea = true;
                    m_OutOfPathFlag = false;
                    m_AnyFingerRemoveFlag = false;
                    return;
                }

                // 紀錄前個手指碰觸螢幕的訊息
                m_prevTouches.Assign(m_Touches);

                // m_FingerCount keeps the largest simultaneous count seen across calls and, unlike
                // m_MaxTouches, is never reset in this method.
                if (realcount > m_FingerCount) // 記錄這次測試同時使用的最大點數
                {
                    m_FingerCount = realcount;
                }
            }
        }

        /// <summary>
        /// Close is called only on a form that is not yet disposed; a disposed form is left as it
        /// is.
        /// </summary>
        public void close_touches()
        {
            Module1.ConsoleShow("DrawBar::close_touches()");

            if (!m_SelsatiaDevice.m_FullScreen.IsDisposed)
            {
                m_SelsatiaDevice.m_FullScreen.Close();
            }
        }

        public void open_touches(bool FreeTest)
        {
            Module1.ConsoleShow("DrawBar::open_touches()");

            // The palette goes back to the basic colours, and myColors[8] is used for the
            // subtype-0 caption below.
            myColors = myBasicColors;    // Setting the orginal color
            PaintColor = 1;

            // A disposed form cannot be shown again, so a new one is built from the screen size
            // and the current paint settings.
            if (m_SelsatiaDevice.m_FullScreen.IsDisposed == true)
            {
                m_SelsatiaDevice.m_FullScreen = new BriteFen.FullScreen(ScreenWidth, ScreenHeight, PaintLines, PaintThickness);
            }

            // Both graphics fields refer to the same object of the form, so drawing through either
            // one reaches the same surface.
            trackedTouchesGfx = trackedTouchesGfxCopy = m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx; // 告知全螢幕開啟後應使用來繪製畫面的繪圖物體

            // 手動先 Show() 顯示全螢幕視窗
            if ((m_SubType == 1) || (m_SubType == 2) || (m_SubType == 3) || (m_SubType == 4))
            {
                // 先 minimized 變為最小視窗，使顯示出的部分不那麼顯眼，隨後切回正常顯示狀態
                m_SelsatiaDevice.m_FullScreen.WindowState = FormWindowState.Minimized;
                m_SelsatiaDevice.m_FullScreen.Show();
                m_SelsatiaDevice.m_FullScreen.WindowState = FormWindowState.Normal;
            }
            else
            {
                // Subtype 0 and any value outside 1 to 4 just raise and show the form.
                m_SelsatiaDevice.m_FullScreen.BringToFront();
                m_SelsatiaDevice.m_FullScreen.Show();
            }

            // The size is read after Show, and every touch-to-pixel mapping and pattern coordinate
            // in this class is computed from it.
            touchWindowWidth = m_SelsatiaDevice.m_FullScreen.Width;
            touchWindowHeight = m_SelsatiaDevice.m_FullScreen.Height;
            trackedTouchesGfx.Clear(Color.Empty);
            trackedTouchesGfxCopy.Clear(Color.Empty);

            // Subtype 0 writes a caption at one third of the window size: "Free Drawing" for a
            // free test, otherwise the LowLimit finger count.
            if (m_SubType == 0)
            {
                if (FreeTest == true)
                {
                    Font drawFont;
                    drawFont = new Font("Arial", 20);

                    trackedTouchesGfx.DrawString("   Free  Drawing ....", drawFont, myColors[8], ((float)touchWindowWidth / 3), ((float)touchWindowHeight / 3));
                    drawFont.Dispose();
                    drawFont = null;
                }
                else
                {
                    Font drawFont;
                    drawFont = new Font("Arial", 20);

                    trackedTouchesGfx.DrawString(LowLimit + "  Finger(s) Drawing ....", drawFont, myColors[8], ((float)touchWindowWidth / 3), ((float)touchWindowHeight / 3));
                    drawFont.Dispose();
                    drawFont = null;
                }
            }
            else if (m_SubType == 1)
            {
                // Subtypes 1 to 4 each draw their own starting pattern for the current m_TestType
                // and m_DrawTestStage; subtype 2 is the cross-check frame that
                // new_update_touches_cross_check_only redraws as stages change.
                new_show_graph_of_frame_or_cross_test(m_TestType, m_DrawTestStage, true);

            }
            else if (m_SubType == 2)
            {
                new_update_drawing_frame_with_cross_check(m_TestType, m_DrawTestStage, true);
            }
            else if (m_SubType == 3)
            {
                new_update_drawing_four_points_check(m_TestType, m_DrawTestStage, true);

            }
            else if (m_SubType == 4)
            {
                update_drawing_ten_fingers_check();
            }
        }
    }
}
