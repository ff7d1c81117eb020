/*
 * Draws the guide picture for a touch test onto trackedTouchesGfxCopy, a drawing surface held by
 * the DrawBar class, using one of three layouts chosen by TestType. Layout 0 paints a blue window
 * with four black bands along the edges, numbered arrows and, when Pass is true, a highlight for
 * the given Stage. Layout 1 paints four blue triangles around a cross, numbered corner circles and
 * two diagonal arrows, and highlights one diagonal in stage 1. Layout 2 paints the same four bands
 * with short arrows and four numbered corner boxes, and ignores Stage and Pass. All coordinates
 * come from the window size and the frame and path widths held in fields, so those fields must be
 * set before the call.
 */
using System;
using System.Drawing;

namespace testprogram.testitem {
    public partial class DrawBar: TestItem {
        /// <summary>
        /// TestType selects the layout (0, 1 or 2; any other value draws nothing). Stage selects
        /// which progress highlight is added, and Pass gates that highlight, so a false Pass leaves
        /// only the base layout. Nothing is returned; the result exists only as pixels in
        /// trackedTouchesGfxCopy. Each branch creates and disposes its own font, StringFormat and
        /// white SolidBrush, and the two pens are disposed at the very end whichever branch ran.
        /// </summary>
        public void new_show_graph_of_frame_or_cross_test(int TestType, int Stage, bool Pass) {
            System.Drawing.Pen pen_tp = null, pen;
            System.Drawing.Brush Blue_brush, Black_brush, White_brush, YellowGreen_brush;
            System.Drawing.Point[] outside_point = null, point_2 = null, point_4 = null, point_up = null;
            System.Drawing.Point[] point_left_1 = null, point_right_2 = null;
            System.Drawing.Point[] point_down_3, point_cross_up, point_cross_right, point_cross_left, point_cross, point_inline;
            System.Drawing.Font font_red_dot;
            System.Drawing.Font font_stage;
            System.Drawing.StringFormat StrFormat;
            float[] dashValues = null;
            int point_distance;
            int path_length;
            int segment_length;

            // The Brushes.* properties return shared brushes owned by the library. That is why
            // none of these four are disposed; only the SolidBrush later assigned to White_brush
            // is.
            Blue_brush = System.Drawing.Brushes.Blue;
            Black_brush = System.Drawing.Brushes.Black;
            White_brush = System.Drawing.Brushes.White;
            // YellowGreen_brush holds the stock GreenYellow brush. It is the highlight colour laid
            // over bands that a stage has completed.
            YellowGreen_brush = System.Drawing.Brushes.GreenYellow;
            // Both pens are solid white and 3 units wide. pen draws box outlines and arrows.
            // pen_tp is given a dash pattern and draws the dashed guide lines and the corner
            // circles.
            pen = new System.Drawing.Pen(System.Drawing.Color.White, 3);
            pen_tp = new System.Drawing.Pen(System.Drawing.Color.White, 3);
            // DashPattern entries are measured in multiples of the pen width. With width 3, the
            // values 4 and 2 give 12-unit dashes separated by 6-unit gaps.
            dashValues = new float[2];
            dashValues[0] = 4;
            dashValues[1] = 2;
            pen_tp.DashPattern = dashValues;
            // Frame layout. Order matters throughout this branch: each fill or line paints over
            // whatever was drawn before it, so the base picture comes first and the stage
            // highlights last.
            if (TestType == 0) //Frame 0: 全黑場
            {
                //在原本的全黑場圖給圖
                outside_point = new Point[4];
                // The first fill covers the whole window in blue. The four black fills that follow
                // leave blue only where no band reaches, so the bands stand out against it.
                outside_point[0] = new Point(0, 0);
                outside_point[1] = new Point(this.touchWindowWidth, 0);
                outside_point[2] = new Point(this.touchWindowWidth, this.touchWindowHeight);
                outside_point[3] = new Point(0, this.touchWindowHeight);
                trackedTouchesGfxCopy.FillPolygon(Blue_brush, outside_point);
                //全黑色點掉
                point_2 = new Point[4];
                // The black fills are the bands along the top, right, bottom and left edges, built
                // from corner points held in fields. The left piece begins level with the lower
                // edge of the top corner boxes, not at the window corner.
                point_2[0] = m_pointOuterLT;
                point_2[1] = m_pointOuterRT;
                point_2[2] = m_pointPathTopRB;
                point_2[3] = m_pointPathTopLB;
                trackedTouchesGfxCopy.FillPolygon(Black_brush, point_2);
                point_4 = new Point[4];
                point_4[0] = m_pointOuterRT;
                point_4[1] = m_pointOuterRB;
                point_4[2] = m_pointPathRightLB;
                point_4[3] = m_pointPathRightLT;
                trackedTouchesGfxCopy.FillPolygon(Black_brush, point_4);
                point_up = new Point[4];
                point_up[0] = m_pointPathButtomRT;
                point_up[1] = m_pointOuterRB;
                point_up[2] = m_pointOuterLB;
                point_up[3] = m_pointPathButtomLT;
                trackedTouchesGfxCopy.FillPolygon(Black_brush, point_up);
                point_left_1 = new Point[4];
                // Unlike the other corners, left_1_point and point3 are computed here. Both lie at
                // y = m_verticalFrameWidth + m_verticalPathWidth, the lower edge of the top-left
                // corner box. Their x values are that box's right edge and left edge.
                Point left_1_point = new Point(m_horizontalFrameWidth + m_horizontalPathWidth, m_verticalFrameWidth + m_verticalPathWidth);
                point_left_1[0] = left_1_point;
                point_left_1[1] = m_pointPathLeftRB;
                point_left_1[2] = m_pointOuterLB;
                Point point3 = new Point(m_horizontalFrameWidth, m_verticalFrameWidth + m_verticalPathWidth);
                point_left_1[3] = point3;
                trackedTouchesGfxCopy.FillPolygon(Black_brush, point_left_1);
                // The size uses integer division, so a path width of 60 gives 40 and a width of 61
                // gives 40 as well. The Font constructor rejects a size of 0, so
                // m_horizontalPathWidth must be at least 2 here.
                font_stage = new System.Drawing.Font("Arial", (m_horizontalPathWidth * 2) / 3); // 2/3 is the proportion
                // Centring both ways places each digit in the middle of the rectangle passed to
                // DrawString.
                StrFormat = new StringFormat();
                StrFormat.Alignment = StringAlignment.Center;
                StrFormat.LineAlignment = StringAlignment.Center;
                // White_brush is replaced by a new SolidBrush before any text is drawn. The
                // Dispose call at the end of the branch therefore releases this brush and never
                // the shared Brushes.White.
                White_brush = new SolidBrush(System.Drawing.Color.White);

                /*****************Draw the horizontal line*****************/
#region Draw the arrows of the path
                // line1
                // ====
                point_distance = touchWindowWidth / 3;
                // The top and bottom arrows span the middle third of the window width, from W/3 to
                // 2W/3. The side arrows span the middle third of the height.
                Int32 Height_point_distance = touchWindowHeight / 3;
                // Top arrow, drawn half a path width below the lower edge of the top corner boxes.
                // With W=1200, vFW=20 and vPW=60, the shaft runs at y = 20 + 90 = 110 from x 400
                // to x 800.
                trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth / 3, (m_verticalFrameWidth) + (m_verticalPathWidth * 3 / 2), touchWindowWidth / 3 + point_distance, (m_verticalFrameWidth) + (m_verticalPathWidth * 3 / 2));
                //The right of the arrow
                trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth / 3 + point_distance, (m_verticalFrameWidth) + (m_verticalPathWidth * 3 / 2), (touchWindowWidth / 3 + (point_distance * 9 / 10)), m_verticalFrameWidth + m_verticalPathWidth);//右上
                // The two barbs both start at the right end of the shaft and go back to 9/10 of
                // the span. In the example they reach (760, 80) and (760, 140), i.e. one path
                // width above and below the shaft's band position, so the head points right.
                trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth / 3 + point_distance, (m_verticalFrameWidth) + (m_verticalPathWidth * 3 / 2), (touchWindowWidth / 3 + (point_distance * 9 / 10)), m_verticalFrameWidth + (m_verticalPathWidth * 2));//右下
                //string
                RectangleF Rec_2 = new RectangleF(((touchWindowWidth / 2) - (m_horizontalPathWidth / 2)), ((m_verticalFrameWidth) + (m_verticalPathWidth * 5 / 3)), m_horizontalPathWidth, m_verticalPathWidth);
                trackedTouchesGfxCopy.DrawString("1", font_stage, White_brush, Rec_2, StrFormat);


                // line2
                // n ===
                trackedTouchesGfxCopy.DrawLine(pen, (Int32)(touchWindowWidth - ((m_horizontalPathWidth * 1.5) + m_horizontalFrameWidth)), Height_point_distance, (Int32)(touchWindowWidth - ((m_horizontalPathWidth * 1.5) + m_horizontalFrameWidth)), Height_point_distance + Height_point_distance);
                //The arrow up of the arrow
                trackedTouchesGfxCopy.DrawLine(pen, (Int32)(touchWindowWidth - ((m_horizontalPathWidth * 1.5) + m_horizontalFrameWidth)), Height_point_distance + Height_point_distance, (Int32)((touchWindowWidth - ((m_horizontalPathWidth * 1.5) + m_horizontalFrameWidth)) + m_horizontalPathWidth * 0.5), Height_point_distance + (Height_point_distance * 9 / 10));//右上
                // Right-side arrow. The shaft stands at x = W - (1.5 hPW + hFW) and runs from H/3
                // to 2H/3; the cast truncates toward zero. With W=1200, hPW=60, hFW=20 and H=900,
                // x = 1090 and the shaft runs from 300 to 600. Both barbs start at the lower end
                // and reach x 1120 and 1060 at y 570, so the head is at the bottom.
                trackedTouchesGfxCopy.DrawLine(pen, (Int32)(touchWindowWidth - ((m_horizontalPathWidth * 1.5) + m_horizontalFrameWidth)), Height_point_distance + Height_point_distance, (Int32)((touchWindowWidth - ((m_horizontalPathWidth * 1.5) + m_horizontalFrameWidth)) - m_horizontalPathWidth * 0.5), Height_point_distance + (Height_point_distance * 9 / 10));//右下
                //string
                RectangleF Rec_4 = new RectangleF((float)(touchWindowWidth - ((m_horizontalPathWidth * 2.5) + m_horizontalFrameWidth)), ((touchWindowHeight / 2) - (m_verticalPathWidth / 2)), m_horizontalPathWidth, m_verticalPathWidth);
                trackedTouchesGfxCopy.DrawString("2", font_stage, White_brush, Rec_4, StrFormat);

                // line3
                // n ===
                trackedTouchesGfxCopy.DrawLine(pen, (m_horizontalPathWidth * 3 / 2) + m_horizontalFrameWidth, Height_point_distance, (m_horizontalPathWidth * 3 / 2) + m_horizontalFrameWidth, Height_point_distance + Height_point_distance);
                //The arrow up of the arrow
                trackedTouchesGfxCopy.DrawLine(pen, (m_horizontalPathWidth * 3 / 2) + m_horizontalFrameWidth, Height_point_distance + Height_point_distance, m_horizontalPathWidth + m_horizontalFrameWidth, Height_point_distance + (Height_point_distance * 9 / 10));//左上
                // Left-side arrow, mirroring the right one. The shaft is at x = 3/2 hPW + hFW (110
                // in the example), and the barbs reach x = hPW + hFW (80) and x = 2 hPW + hFW
                // (140) at y 570. As on the right side, the head is at the lower end.
                trackedTouchesGfxCopy.DrawLine(pen, (m_horizontalPathWidth * 3 / 2) + m_horizontalFrameWidth, Height_point_distance + Height_point_distance, m_horizontalPathWidth * 2 + m_horizontalFrameWidth, Height_point_distance + (Height_point_distance * 9 / 10));//the line2 of up
                // Label "3" starts at 5/3 hPW + hFW, which is 120 in the example. That places it
                // just right of the shaft at 110, spanning 120 to 180, and centred vertically.
                RectangleF Rec_3 = new RectangleF((m_horizontalPathWidth * 5 / 3) + m_horizontalFrameWidth, ((touchWindowHeight / 2) - (m_verticalPathWidth / 2)), m_horizontalPathWidth, m_verticalPathWidth);
                trackedTouchesGfxCopy.DrawString("3", font_stage, White_brush, Rec_3, StrFormat);

                // line4
                // === n ==
                trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth / 3, (Int32)(touchWindowHeight - ((m_verticalFrameWidth) + (m_verticalPathWidth * 1.5))), touchWindowWidth / 3 + point_distance, (Int32)(touchWindowHeight - ((m_verticalFrameWidth) + (m_verticalPathWidth * 1.5))));
                //The right of the arrow
                trackedTouchesGfxCopy.DrawLine(pen, (touchWindowWidth / 3 + point_distance), (Int32)(touchWindowHeight - ((m_verticalFrameWidth) + (m_verticalPathWidth * 1.5))), (touchWindowWidth / 3 + (point_distance * 9 / 10)), touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth);//右上
                // Bottom arrow, mirroring the top one. The shaft is at y = H - (vFW + 1.5 vPW),
                // which is 790 in the example, from x 400 to 800. The barbs end at (760, 820) and
                // (760, 760), so the head again points right.
                trackedTouchesGfxCopy.DrawLine(pen, (touchWindowWidth / 3 + point_distance), (Int32)(touchWindowHeight - ((m_verticalFrameWidth) + (m_verticalPathWidth * 1.5))), (touchWindowWidth / 3 + (point_distance * 9 / 10)), touchWindowHeight - ((m_verticalFrameWidth) + (m_verticalPathWidth * 2)));//右下
                //string
                RectangleF Rec_1 = new RectangleF(((touchWindowWidth / 2) - (m_horizontalPathWidth / 2)), (float)(touchWindowHeight - ((m_verticalPathWidth * 2.5) + (m_verticalFrameWidth))), m_horizontalPathWidth, m_verticalPathWidth);
                trackedTouchesGfxCopy.DrawString("4", font_stage, White_brush, Rec_1, StrFormat);
                #endregion
                /*****************finish Draw the horizontal line*****************/

                /////////corner boxes used by the stages/////
                point_right_2 = new Point[4];
                // Three corner boxes, each m_horizontalPathWidth wide and m_verticalPathWidth tall
                // and inset from the window edges by the frame widths. point_right_2 is top-right,
                // point_inline is top-left and point_down_3 is bottom-left. With W=1200, the
                // top-right box spans x 1120 to 1180 and y 20 to 80.
                point_right_2[0] = new Point(touchWindowWidth - m_horizontalPathWidth - m_horizontalFrameWidth, m_verticalFrameWidth);
                point_right_2[1] = new Point(touchWindowWidth - m_horizontalFrameWidth, m_verticalFrameWidth);
                point_right_2[2] = new Point(touchWindowWidth - m_horizontalFrameWidth, m_verticalFrameWidth + m_verticalPathWidth);
                point_right_2[3] = new Point(touchWindowWidth - m_horizontalPathWidth - m_horizontalFrameWidth, m_verticalFrameWidth + m_verticalPathWidth);
                point_inline = new Point[4];
                point_inline[0] = new Point(m_horizontalFrameWidth, m_verticalFrameWidth);
                point_inline[1] = new Point(m_horizontalPathWidth + m_horizontalFrameWidth, m_verticalFrameWidth);
                point_inline[2] = new Point(m_horizontalPathWidth + m_horizontalFrameWidth, m_verticalFrameWidth + m_verticalPathWidth);
                point_inline[3] = new Point(m_horizontalFrameWidth, m_verticalFrameWidth + m_verticalPathWidth);

                point_down_3 = new Point[4];
                point_down_3[0] = new Point(m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth);
                point_down_3[1] = new Point(m_horizontalPathWidth + m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth);
                point_down_3[2] = new Point(m_horizontalPathWidth + m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth);
                point_down_3[3] = new Point(m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth);

                // Stages 0 to 3 each add a highlight only when Pass is true; any other Stage adds
                // nothing. A stage greens the bands finished so far, outlines the corner box where
                // the next stroke starts, and draws a dashed guide along the next band's centre.
                switch (Stage) {
                    case 0:
                        //////drawing code start place////////
                        //黑色到第一個
                        if (Pass == true) {
                            // Stage 0 outlines the top-left box with four lines that trace its
                            // edges. It then draws a dashed guide along the top band's centre from
                            // the centre of that box to the centre of the top-right box; in the
                            // example the guide runs from (50, 50) to (1150, 50).
                            trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth, m_verticalFrameWidth, m_horizontalFrameWidth + m_horizontalPathWidth, m_verticalFrameWidth);
                            trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth + m_horizontalPathWidth, m_verticalFrameWidth, m_horizontalFrameWidth + m_horizontalPathWidth, m_verticalFrameWidth + m_verticalPathWidth);
                            trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth + m_horizontalPathWidth, m_verticalFrameWidth + m_verticalPathWidth, m_horizontalFrameWidth, m_verticalFrameWidth + m_verticalPathWidth);
                            trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth, m_verticalFrameWidth + m_verticalPathWidth, m_horizontalFrameWidth, m_verticalFrameWidth);

                            trackedTouchesGfxCopy.DrawLine(pen_tp, m_horizontalFrameWidth + (m_horizontalPathWidth / 2), m_verticalFrameWidth + (m_verticalPathWidth / 2), touchWindowWidth - m_horizontalFrameWidth - (m_horizontalPathWidth / 2), m_verticalFrameWidth + (m_verticalPathWidth / 2));
                        }
                        break;
                    case 1:
                        if (Pass == true) {
                            // The top band turns GreenYellow first, then the top-right box is
                            // refilled black. Reversing these two fills would let the green cover
                            // the box. The box is then outlined, and a dashed guide runs down the
                            // right band's centre from (1150, 50) to (1150, 850) in the example.
                            trackedTouchesGfxCopy.FillPolygon(YellowGreen_brush, point_2);
                            trackedTouchesGfxCopy.FillPolygon(Black_brush, point_right_2);
                            //==================
                            trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth, m_verticalFrameWidth, touchWindowWidth - m_horizontalFrameWidth, m_verticalFrameWidth);
                            //n
                            trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth - m_horizontalFrameWidth, m_verticalFrameWidth, touchWindowWidth - m_horizontalFrameWidth, m_verticalFrameWidth + m_verticalPathWidth);
                            //===
                            trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth - m_horizontalFrameWidth, m_verticalFrameWidth + m_verticalPathWidth, touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth, m_verticalFrameWidth + m_verticalPathWidth);
                            //u
                            trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth, m_verticalFrameWidth + m_verticalPathWidth, touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth, m_verticalFrameWidth);
                            //newly line
                            trackedTouchesGfxCopy.DrawLine(pen_tp, touchWindowWidth - m_horizontalFrameWidth - (m_horizontalPathWidth / 2), m_verticalFrameWidth + (m_verticalPathWidth / 2), touchWindowWidth - m_horizontalFrameWidth - (m_horizontalPathWidth / 2), touchWindowHeight - m_verticalFrameWidth - (m_verticalPathWidth / 2));
                        }
                        break;
                    case 2:
                        if (Pass == true) {
                            // Stage 2 greens the top and right bands and refills the top-left box
                            // black after them so it stays black. It then outlines that box and
                            // runs a dashed guide down the left band's centre, from (50, 50) to
                            // (50, 850) in the example.
                            trackedTouchesGfxCopy.FillPolygon(YellowGreen_brush, point_2);
                            trackedTouchesGfxCopy.FillPolygon(YellowGreen_brush, point_4);
                            trackedTouchesGfxCopy.FillPolygon(Black_brush, point_inline);
                            //==================
                            trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth, m_verticalFrameWidth, m_horizontalFrameWidth + m_horizontalPathWidth, m_verticalFrameWidth);
                            //n
                            trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth + m_horizontalPathWidth, m_verticalFrameWidth, m_horizontalFrameWidth + m_horizontalPathWidth, m_verticalFrameWidth + m_verticalPathWidth);
                            //===
                            trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth + m_horizontalPathWidth, m_verticalFrameWidth + m_verticalPathWidth, m_horizontalFrameWidth, m_verticalFrameWidth + m_verticalPathWidth);
                            //u
                            trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth, m_verticalFrameWidth + m_verticalPathWidth, m_horizontalFrameWidth, m_verticalFrameWidth);
                            //newly line
                            trackedTouchesGfxCopy.DrawLine(pen_tp, m_horizontalFrameWidth + (m_horizontalPathWidth / 2), m_verticalFrameWidth + (m_verticalPathWidth / 2), m_horizontalFrameWidth + (m_horizontalPathWidth / 2), touchWindowHeight - m_verticalFrameWidth - (m_verticalPathWidth / 2));
                        }
                        break;
                    case 3:
                        if (Pass == true) {
                            // Stage 3 greens the top, right and left bands; the bottom band stays
                            // black. The bottom-left box is refilled and outlined, and a dashed
                            // guide runs along the bottom band's centre from (50, 850) to (1150,
                            // 850) in the example.
                            trackedTouchesGfxCopy.FillPolygon(YellowGreen_brush, point_2);
                            trackedTouchesGfxCopy.FillPolygon(YellowGreen_brush, point_4);
                            trackedTouchesGfxCopy.FillPolygon(YellowGreen_brush, point_left_1);
                            trackedTouchesGfxCopy.FillPolygon(Black_brush, point_down_3);
                            //==================
                            trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth, m_horizontalFrameWidth + m_horizontalPathWidth, touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth);
                            //n
                            trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth + m_horizontalPathWidth, touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth, m_horizontalFrameWidth + m_horizontalPathWidth, touchWindowHeight - m_verticalFrameWidth);
                            //===
                            trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth + m_horizontalPathWidth, touchWindowHeight - m_verticalFrameWidth, m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth);
                            //u
                            trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth, m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth);
                            //newly line
                            trackedTouchesGfxCopy.DrawLine(pen_tp, m_horizontalFrameWidth + (m_horizontalPathWidth / 2), touchWindowHeight - m_verticalFrameWidth - (m_verticalPathWidth / 2), touchWindowWidth - m_horizontalFrameWidth - (m_horizontalPathWidth / 2), touchWindowHeight - m_verticalFrameWidth - (m_verticalPathWidth / 2));
                        }
                        break;
                    default:
                        break;
                }

                outside_point = null;
                point_2 = null;
                point_4 = null;
                point_up = null;
                point_left_1 = null;
                point_right_2 = null;
                point_inline = null;
                point_down_3 = null;
                // Releases the three objects this branch created. The stock blue, black and
                // GreenYellow brushes are left alone.
                font_stage.Dispose(); StrFormat.Dispose(); White_brush.Dispose();
                /*****************FRAME  End  ***********************************************************************/
            } else if (TestType == 1) {
                /*Cross only two stage*/
                // ==> 在原本的全黑十字圖給圖
                point_cross_up = new Point[3];
                // Cross layout. Four blue triangles each join two cross points to one of the
                // m_pointMiddle* points. Unlike layouts 0 and 2 there is no full-window fill, so
                // the rest of the surface keeps whatever it already held.
                point_cross_up[0] = m_pointCrossLTR;
                point_cross_up[1] = m_pointCrossRTL;
                point_cross_up[2] = m_pointMiddleUp;
                trackedTouchesGfxCopy.FillPolygon(Blue_brush, point_cross_up);

                point_cross_right = new Point[3];
                point_cross_right[0] = m_pointCrossRTB;
                point_cross_right[1] = m_pointCrossRBT;
                point_cross_right[2] = m_pointMiddleRight;
                trackedTouchesGfxCopy.FillPolygon(Blue_brush, point_cross_right);

                point_cross_left = new Point[3];
                point_cross_left[0] = m_pointCrossRBL;
                point_cross_left[1] = m_pointCrossLBR;
                point_cross_left[2] = m_pointMiddleButtom;
                trackedTouchesGfxCopy.FillPolygon(Blue_brush, point_cross_left);

                point_cross = new Point[3];
                point_cross[0] = m_pointCrossLBT;
                point_cross[1] = m_pointCrossLTB;
                point_cross[2] = m_pointMiddleLeft;
                trackedTouchesGfxCopy.FillPolygon(Blue_brush, point_cross);

                point_cross_up = null;
                point_cross_right = null;
                point_cross_left = null;
                point_cross = null;

                /**************************圈圈************************/

                Rectangle re_1 = new Rectangle(0, 0, m_horizontalFrameWidth, m_verticalFrameWidth);
                // The four rectangles are frame-sized cells in the window corners: re_1 top-left,
                // re_2 bottom-right, re_3 top-right and re_4 bottom-left. The dashed pen draws the
                // ellipse inscribed in each cell.
                Rectangle re_2 = new Rectangle(touchWindowWidth - m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth, m_horizontalFrameWidth, m_verticalFrameWidth);
                Rectangle re_3 = new Rectangle(touchWindowWidth - m_horizontalFrameWidth, 0, m_horizontalFrameWidth, m_verticalFrameWidth);
                Rectangle re_4 = new Rectangle(0, touchWindowHeight - m_verticalFrameWidth, m_horizontalFrameWidth, m_verticalFrameWidth);
                trackedTouchesGfxCopy.DrawEllipse(pen_tp, re_1);
                trackedTouchesGfxCopy.DrawEllipse(pen_tp, re_2);
                trackedTouchesGfxCopy.DrawEllipse(pen_tp, re_3);
                trackedTouchesGfxCopy.DrawEllipse(pen_tp, re_4);
                // Corner digits are sized from the frame width, not the path width. A frame width
                // of 20 gives (20*2)/3 = 13, and the frame width must be at least 2 for the Font
                // constructor to accept the size.
                font_red_dot = new System.Drawing.Font("Arial", (m_horizontalFrameWidth * 2) / 3); // 2/3 is the proportion
                StrFormat = new StringFormat();
                StrFormat.Alignment = StringAlignment.Center;
                StrFormat.LineAlignment = StringAlignment.Center;
                White_brush = new SolidBrush(System.Drawing.Color.White);
                // Top-left and bottom-right both get "1", while top-right and bottom-left both get
                // "2". Each digit thus marks both ends of one diagonal.
                RectangleF Rec_1 = new RectangleF(0.0F, 0.0F, m_horizontalFrameWidth, m_verticalFrameWidth);
                trackedTouchesGfxCopy.DrawString("1", font_red_dot, White_brush, Rec_1, StrFormat);
                //
                RectangleF Rec_2 = new RectangleF(touchWindowWidth - m_horizontalFrameWidth, 0, m_horizontalFrameWidth, m_verticalFrameWidth);
                trackedTouchesGfxCopy.DrawString("2", font_red_dot, White_brush, Rec_2, StrFormat);
                //
                RectangleF Rec_3 = new RectangleF(touchWindowWidth - m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth, m_horizontalFrameWidth, m_verticalFrameWidth);
                trackedTouchesGfxCopy.DrawString("1", font_red_dot, White_brush, Rec_3, StrFormat);
                //
                RectangleF Rec_4 = new RectangleF(0, touchWindowHeight - m_verticalFrameWidth, m_horizontalFrameWidth, m_verticalFrameWidth);
                trackedTouchesGfxCopy.DrawString("2", font_red_dot, White_brush, Rec_4, StrFormat);




 /* LTRB */
                trackedTouchesGfxCopy.DrawLine(pen, m_LTRB_rotate_tailx, m_LTRB_rotate_taily, m_LTRB_rotate_headx, m_LTRB_rotate_heady);
                // Each arrow is three lines ending at the same head point: the shaft from tail to
                // head, then a barb from each of the left and right points. All coordinates are
                // read from the m_LTRB_rotate_* fields.
                trackedTouchesGfxCopy.DrawLine(pen, m_LTRB_rotate_leftx, m_LTRB_rotate_lefty, m_LTRB_rotate_headx, m_LTRB_rotate_heady);
                trackedTouchesGfxCopy.DrawLine(pen, m_LTRB_rotate_rightx, m_LTRB_rotate_righty, m_LTRB_rotate_headx, m_LTRB_rotate_heady);

/* RTLB */
              trackedTouchesGfxCopy.DrawLine(pen, m_RTLB_rotate_tailx, m_RTLB_rotate_taily, m_RTLB_rotate_headx, m_RTLB_rotate_heady);
                // The second diagonal arrow is drawn the same way from the m_RTLB_rotate_* fields.
                trackedTouchesGfxCopy.DrawLine(pen, m_RTLB_rotate_leftx, m_RTLB_rotate_lefty, m_RTLB_rotate_headx, m_RTLB_rotate_heady);
                trackedTouchesGfxCopy.DrawLine(pen, m_RTLB_rotate_rightx, m_RTLB_rotate_righty, m_RTLB_rotate_headx, m_RTLB_rotate_heady);




                // Only stage 1 with Pass true adds anything in this layout; stage 0 and every
                // other value leave the base picture as drawn.
                switch (Stage) {
                    case 0:
                        break;
                    case 1:
                        if (Pass == true) {
                            // The six points trace a band along the diagonal from top-left to
                            // bottom-right, one frame cell wide at each end. With W=1200, H=900
                            // and 20-unit frames the points are (0,0), (20,0), (1200,880),
                            // (1200,900), (1180,900) and (0,20). Filled last, it paints over the
                            // circles, digits and arrow parts inside the band.
                            point_left_1 = new Point[6];
                            point_left_1[0] = new Point(0, 0);
                            point_left_1[1] = new Point(m_horizontalFrameWidth, 0);
                            point_left_1[2] = new Point(touchWindowWidth, touchWindowHeight - m_verticalFrameWidth);
                            point_left_1[3] = new Point(touchWindowWidth, touchWindowHeight);
                            point_left_1[4] = new Point(touchWindowWidth - m_horizontalFrameWidth, touchWindowHeight);
                            point_left_1[5] = new Point(0, m_verticalFrameWidth);
                            trackedTouchesGfxCopy.FillPolygon(YellowGreen_brush, point_left_1);
                            break;
                        }
                        break;
                    default:
                        break;
                }
                // Releases the font, format and brush created for the corner digits.
                font_red_dot.Dispose(); StrFormat.Dispose(); White_brush.Dispose();
            } else if (TestType == 2) {
                /*four corners with arrows*/
                path_length = touchWindowWidth - m_horizontalFrameWidth * 2;
                segment_length = path_length / 6;
                outside_point = new Point[4];
                outside_point[0] = new Point(0, 0);
                outside_point[1] = new Point(touchWindowWidth, 0);
                outside_point[2] = new Point(touchWindowWidth, touchWindowHeight);
                outside_point[3] = new Point(0, touchWindowHeight);
                // The full blue fill comes first, then each black band is drawn and immediately
                // given its arrow.
                trackedTouchesGfxCopy.FillPolygon(Blue_brush, outside_point);
                //top path
                point_2 = new Point[4];
                point_2[0] = m_pointOuterLT;
                point_2[1] = m_pointOuterRT;
                point_2[2] = m_pointPathTopRB;
                point_2[3] = m_pointPathTopLB;
                trackedTouchesGfxCopy.FillPolygon(Black_brush, point_2);
                //arrow to the right
                trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth + m_horizontalPathWidth, m_verticalFrameWidth + (m_verticalPathWidth / 2), m_horizontalFrameWidth * 2 + segment_length, m_verticalFrameWidth + (m_verticalPathWidth / 2));
                trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth * 2 + segment_length - (segment_length / 4), m_verticalFrameWidth + (m_verticalPathWidth / 2) + (m_verticalPathWidth / 2), m_horizontalFrameWidth * 2 + segment_length, m_verticalFrameWidth + (m_verticalPathWidth / 2));
                trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth * 2 + segment_length - (segment_length / 4), m_verticalFrameWidth + (m_verticalPathWidth / 2) - (m_verticalPathWidth / 2), m_horizontalFrameWidth * 2 + segment_length, m_verticalFrameWidth + (m_verticalPathWidth / 2));
                outside_point = null;
                point_2 = null;
                //right path
                point_4 = new Point[4];
                point_4[0] = m_pointOuterRT;
                point_4[1] = m_pointOuterRB;
                point_4[2] = m_pointPathRightLB;
                point_4[3] = m_pointPathRightLT;
                trackedTouchesGfxCopy.FillPolygon(Black_brush, point_4);
                //arrow down
                trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth - m_horizontalFrameWidth - (m_horizontalPathWidth / 2), m_verticalFrameWidth + m_verticalPathWidth, touchWindowWidth - m_horizontalFrameWidth - (m_horizontalPathWidth / 2), m_verticalFrameWidth * 2 + segment_length);
                trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth - m_horizontalFrameWidth, m_verticalFrameWidth * 2 + segment_length - (segment_length / 4), touchWindowWidth - m_horizontalFrameWidth - (m_horizontalPathWidth / 2), m_verticalFrameWidth * 2 + segment_length);
                trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth, m_verticalFrameWidth * 2 + segment_length - (segment_length / 4), touchWindowWidth - m_horizontalFrameWidth - (m_horizontalPathWidth / 2), m_verticalFrameWidth * 2 + segment_length);
                point_4 = null;
                //bottom path
                point_up = new Point[4];
                point_up[0] = m_pointPathButtomRT;
                point_up[1] = m_pointOuterRB;
                point_up[2] = m_pointOuterLB;
                point_up[3] = m_pointPathButtomLT;
                trackedTouchesGfxCopy.FillPolygon(Black_brush, point_up);
                //arrow to the left
                trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth, touchWindowHeight - m_verticalFrameWidth - (m_verticalPathWidth / 2), touchWindowWidth - m_horizontalFrameWidth * 2 - segment_length, touchWindowHeight - m_verticalFrameWidth - (m_verticalPathWidth / 2));
                trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth - m_horizontalFrameWidth * 2 - segment_length + (segment_length / 4), touchWindowHeight - m_verticalFrameWidth, touchWindowWidth - m_horizontalFrameWidth * 2 - segment_length, touchWindowHeight - m_verticalFrameWidth - (m_verticalPathWidth / 2));
                trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth - m_horizontalFrameWidth * 2 - segment_length + (segment_length / 4), touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth, touchWindowWidth - m_horizontalFrameWidth * 2 - segment_length, touchWindowHeight - m_verticalFrameWidth - (m_verticalPathWidth / 2));
                point_up = null;
                //left path
                point_left_1 = new Point[4];
                // Same left-band polygon as in the frame layout, again starting below the top-left
                // box.
                point_left_1[0] = new Point(m_horizontalFrameWidth + m_horizontalPathWidth, m_verticalFrameWidth + m_verticalPathWidth);
                point_left_1[1] = m_pointPathLeftRB;
                point_left_1[2] = m_pointOuterLB;
                point_left_1[3] = new Point(m_horizontalFrameWidth, m_verticalFrameWidth + m_verticalPathWidth);
                trackedTouchesGfxCopy.FillPolygon(Black_brush, point_left_1);
                //arrow up
                trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth + (m_horizontalPathWidth / 2), touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth, m_horizontalFrameWidth + (m_horizontalPathWidth / 2), touchWindowHeight - m_verticalFrameWidth * 2 - segment_length);
                trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth * 2 - segment_length + (segment_length / 4), m_horizontalFrameWidth + (m_horizontalPathWidth / 2), touchWindowHeight - m_verticalFrameWidth * 2 - segment_length);
                trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth + m_horizontalPathWidth, touchWindowHeight - m_verticalFrameWidth * 2 - segment_length + (segment_length / 4), m_horizontalFrameWidth + (m_horizontalPathWidth / 2), touchWindowHeight - m_verticalFrameWidth * 2 - segment_length);

                // Same 2/3 sizing as in the frame layout, so m_horizontalPathWidth must again be
                // at least 2.
                font_stage = new System.Drawing.Font("Arial", (m_horizontalPathWidth * 2) / 3); // 2/3 is the proportion
                StrFormat = new StringFormat();
                StrFormat.Alignment = StringAlignment.Center;
                StrFormat.LineAlignment = StringAlignment.Center;
                White_brush = new SolidBrush(System.Drawing.Color.White);

                //First
                trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth, m_verticalFrameWidth, m_horizontalFrameWidth + m_horizontalPathWidth, m_verticalFrameWidth);
                trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth + m_horizontalPathWidth, m_verticalFrameWidth, m_horizontalFrameWidth + m_horizontalPathWidth, m_verticalFrameWidth + m_verticalPathWidth);
                trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth + m_horizontalPathWidth, m_verticalFrameWidth + m_verticalPathWidth, m_horizontalFrameWidth, m_verticalFrameWidth + m_verticalPathWidth);
                trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth, m_verticalFrameWidth + m_verticalPathWidth, m_horizontalFrameWidth, m_verticalFrameWidth);
                RectangleF Rec_1 = new RectangleF(m_horizontalFrameWidth, m_verticalFrameWidth, m_horizontalPathWidth, m_verticalPathWidth);
                trackedTouchesGfxCopy.DrawString("1", font_stage, White_brush, Rec_1, StrFormat);
                //Second
                trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth, m_verticalFrameWidth, touchWindowWidth - m_horizontalFrameWidth, m_verticalFrameWidth);
                trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth - m_horizontalFrameWidth, m_verticalFrameWidth, touchWindowWidth - m_horizontalFrameWidth, m_verticalFrameWidth + m_verticalPathWidth);
                trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth - m_horizontalFrameWidth, m_verticalFrameWidth + m_verticalPathWidth, touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth, m_verticalFrameWidth + m_verticalPathWidth);
                trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth, m_verticalFrameWidth + m_verticalPathWidth, touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth, m_verticalFrameWidth);
                RectangleF Rec_2 = new RectangleF(touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth, m_verticalFrameWidth, m_horizontalPathWidth, m_verticalPathWidth);
                trackedTouchesGfxCopy.DrawString("2", font_stage, White_brush, Rec_2, StrFormat);
                //Third
                trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth, touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth, touchWindowWidth - m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth);
                trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth - m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth, touchWindowWidth - m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth);
                trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth - m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth, touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth, touchWindowHeight - m_verticalFrameWidth);
                trackedTouchesGfxCopy.DrawLine(pen, touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth, touchWindowHeight - m_verticalFrameWidth, touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth, touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth);
                RectangleF Rec_3 = new RectangleF(touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth, touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth, m_horizontalPathWidth, m_verticalPathWidth);
                trackedTouchesGfxCopy.DrawString("3", font_stage, White_brush, Rec_3, StrFormat);
                //Fourth
                trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth, m_horizontalFrameWidth + m_horizontalPathWidth, touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth);
                trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth + m_horizontalPathWidth, touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth, m_horizontalFrameWidth + m_horizontalPathWidth, touchWindowHeight - m_verticalFrameWidth);
                trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth + m_horizontalPathWidth, touchWindowHeight - m_verticalFrameWidth, m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth);
                trackedTouchesGfxCopy.DrawLine(pen, m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth, m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth);
                RectangleF Rec_4 = new RectangleF(m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth, m_horizontalPathWidth, m_verticalPathWidth);
                trackedTouchesGfxCopy.DrawString("4", font_stage, White_brush, Rec_4, StrFormat);
                point_left_1 = null;
                // Releases the objects this branch created.
                font_stage.Dispose(); StrFormat.Dispose(); White_brush.Dispose();
            }
            // Runs after whichever branch was taken. For a TestType outside 0 to 2, the pens are
            // still created and disposed, but nothing is drawn.
            pen.Dispose(); pen_tp.Dispose();
        }
    }
}
