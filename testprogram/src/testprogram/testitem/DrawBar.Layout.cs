/*
 * Builds the pixel geometry DrawBar uses: frame and path bands along the screen edges, two
 * diagonal bands across the screen, the four points where the band edges meet near the centre, and
 * two arrow shapes laid along the diagonals. Compute_Needed_Parameters reads the full-screen size,
 * turns m_PathWidth and m_FrameWidth into horizontal and vertical pixel widths, and then derives
 * every other point from those widths. Results are stored only in fields of the class, so this
 * method has to run before any code that reads them. p_SubType picks how widths are scaled and
 * p_TestType picks which shapes are built. Each diagonal edge is kept as a slope and intercept
 * pair (m_a1..m_a4, m_b1..m_b4), and later steps intersect these pairs.
 */
using System;
using testprogram;
using System.Drawing;
using System.Windows.Forms;

namespace testprogram.testitem
{
    public partial class DrawBar : TestItem
    {
        /// <summary>
        /// Returns nothing; every result goes into fields. It is unsafe because p_SubType 1 reads
        /// the physical size through the pointers m_physicalWidth and m_physicalHeight. For a
        /// p_SubType other than 1, 2 or 3, only the two window sizes below are updated. For a
        /// p_TestType that no branch names, such as 1 with p_SubType 1, only the parts outside the
        /// p_TestType checks are set. Fields that a branch does not touch keep their earlier
        /// values.
        /// </summary>
        public unsafe void Compute_Needed_Parameters(int p_SubType, int p_TestType)
        {
            // All later coordinates are pixels in this full-screen space, with (0,0) at the
            // top-left corner and y growing downward. Every branch derives its points from these
            // two sizes.
            touchWindowWidth = m_SelsatiaDevice.m_FullScreen.Width;
            touchWindowHeight = m_SelsatiaDevice.m_FullScreen.Height;
            // Scratch values: the line and arrow locals hold an arrow shape before rotation, and
            // the single letters hold the reference vectors, the cosine and sine, and the pivot of
            // a rotation.
            double b, c, m, n, p;
            int A, B,
                D, E, M, N,
                horizcrossX, vercrossY, vercrossX, horizcrossY,
                x,

                tx, ty, tz,
                lineheadx, lineheady,
                linetailx, linetaily,
                lineleftx, lineleftys,
                linerightx, linerighty;

            if (p_SubType == 1)
            {
                // Scales a width given in physical units by pixels per unit on each axis. For
                // example, with a 1000 px wide window, *m_physicalWidth of 250 and m_PathWidth of
                // 10, the path is 10·4 = 40 px wide. The double cast keeps the ratio fractional,
                // and the int cast then truncates the product.
                m_horizontalPathWidth = (int)(m_PathWidth * (touchWindowWidth / (double)(*m_physicalWidth)));
                m_verticalPathWidth = (int)(m_PathWidth * (touchWindowHeight / (double)(*m_physicalHeight)));

                m_horizontalFrameWidth = (int)(m_FrameWidth * (touchWindowWidth / (double)(*m_physicalWidth)));
                m_verticalFrameWidth = (int)(m_FrameWidth * (touchWindowHeight / (double)(*m_physicalHeight)));

                // The outer rectangle is the screen inset by the frame width on each side. With
                // W=1000, H=600 and both frame widths 20, its corners are (20,20), (980,20),
                // (20,580) and (980,580).
                m_pointOuterLTX = m_horizontalFrameWidth;
                m_pointOuterLTY = m_verticalFrameWidth;

                m_pointOuterRTX = touchWindowWidth - m_horizontalFrameWidth;
                m_pointOuterRTY = m_verticalFrameWidth;

                m_pointOuterLBX = m_horizontalFrameWidth;
                m_pointOuterLBY = touchWindowHeight - m_verticalFrameWidth;


                m_pointOuterRBX = touchWindowWidth - m_horizontalFrameWidth;
                m_pointOuterRBY = touchWindowHeight - m_verticalFrameWidth;

                // The inner rectangle is inset by frame plus path, so the band between outer and
                // inner is the path bar. With path widths of 40, as in the example above, the
                // inner rectangle runs from (60,60) to (940,540).
                m_pointInnerLTX = m_horizontalFrameWidth + m_horizontalPathWidth;
                m_pointInnerLTY = m_verticalFrameWidth + m_verticalPathWidth;


                m_pointInnerRTX = touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth;
                m_pointInnerRTY = m_verticalFrameWidth + m_verticalPathWidth;

                m_pointInnerLBX = m_horizontalFrameWidth + m_horizontalPathWidth;
                m_pointInnerLBY = touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth;


                m_pointInnerRBX = touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth;
                m_pointInnerRBY = touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth;

                m_pointOuterLT = new Point(m_pointOuterLTX, m_pointOuterLTY);
                m_pointOuterRT = new Point(m_pointOuterRTX, m_pointOuterRTY);


                m_pointOuterLB = new Point(m_pointOuterLBX, m_pointOuterLBY);

                m_pointOuterRB = new Point(m_pointOuterRBX, m_pointOuterRBY);

                m_pointInnerLT = new Point(m_pointInnerLTX, m_pointInnerLTY);



                m_pointInnerRT = new Point(m_pointInnerRTX, m_pointInnerRTY);


                m_pointInnerLB = new Point(m_pointInnerLBX, m_pointInnerLBY);


                m_pointInnerRB = new Point(m_pointInnerRBX, m_pointInnerRBY);


                // Cross points lie on the screen border, one frame width away from each corner.
                // The two letters after the corner letters say which border each point is on.
                // These points are the ends of the four diagonal lines set up below.
                m_pointCrossLTBX = 0;
                m_pointCrossLTBY = m_verticalFrameWidth;
                m_pointCrossLTRX = m_horizontalFrameWidth;
                m_pointCrossLTRY = 0;


                m_pointCrossRTBX = touchWindowWidth;
                m_pointCrossRTBY = m_verticalFrameWidth;
                m_pointCrossRTLX = touchWindowWidth - m_horizontalFrameWidth;
                m_pointCrossRTLY = 0;

                m_pointCrossLBTX = 0;
                m_pointCrossLBTY = touchWindowHeight - m_verticalFrameWidth;
                m_pointCrossLBRX = m_horizontalFrameWidth;
                m_pointCrossLBRY = touchWindowHeight;


                m_pointCrossRBLX = touchWindowWidth - m_horizontalFrameWidth;
                m_pointCrossRBLY = touchWindowHeight;
                m_pointCrossRBTX = touchWindowWidth;
                m_pointCrossRBTY = touchWindowHeight - m_verticalFrameWidth;


                m_pointCrossLTB = new Point(m_pointCrossLTBX, m_pointCrossLTBY);

                m_pointCrossLTR = new Point(m_pointCrossLTRX, m_pointCrossLTRY);


                m_pointCrossRTB = new Point(m_pointCrossRTBX, m_pointCrossRTBY);

                m_pointCrossRTL = new Point(m_pointCrossRTLX, m_pointCrossRTLY);


                m_pointCrossLBT = new Point(m_pointCrossLBTX, m_pointCrossLBTY);

                m_pointCrossLBR = new Point(m_pointCrossLBRX, m_pointCrossLBRY);


                m_pointCrossRBL = new Point(m_pointCrossRBLX, m_pointCrossRBLY);

                m_pointCrossRBT = new Point(m_pointCrossRBTX, m_pointCrossRBTY);

                horizcrossX = m_pointCrossLTBX - m_pointCrossRBLX;
                horizcrossY = m_pointCrossLTBY - m_pointCrossRBLY;
                m_a1 = horizcrossY / (double)(horizcrossX);
                m_b1 = m_pointCrossLTBY - (m_a1) * m_pointCrossLTBX;


                vercrossX = m_pointCrossLTRX - m_pointCrossRBTX;
                vercrossY = m_pointCrossLTRY - m_pointCrossRBTY;
                m_a2 = vercrossY / (double)vercrossX;
                m_b2 = m_pointCrossLTRY - m_a2 * m_pointCrossLTRX;


                vercrossX = m_pointCrossRTLX - m_pointCrossLBTX;
                vercrossY = m_pointCrossRTLY - m_pointCrossLBTY;
                m_a3 = vercrossY / (double)vercrossX;
                m_b3 = m_pointCrossRTLY - m_a3 * m_pointCrossRTLX;

                horizcrossX = m_pointCrossRTBX - m_pointCrossLBRX;
                horizcrossY = m_pointCrossRTBY - m_pointCrossLBRY;
                m_a4 = horizcrossY / (double)horizcrossX;
                m_b4 = m_pointCrossRTBY - m_a4 * m_pointCrossRTBX;



                //上点交点pointMiddleUp
                m_middleUpX = (int)(-(m_b2 - m_b3) / (m_a2 - m_a3));
                m_middleUpY = (int)(m_a2 * m_middleUpX + m_b2);


                m_pointMiddleUp = new Point(m_middleUpX, m_middleUpY);


                //左点交点pointMiddleLeft
                m_middleLeftX = (int)(-(m_b1 - m_b3) / (m_a1 - m_a3));
                m_middleLeftY = (int)(m_a1 * m_middleLeftX + m_b1);



                m_pointMiddleLeft = new Point(m_middleLeftX, m_middleLeftY);

                //下点交点pointMiddleButtom
                m_middleButtomX = (int)(-(m_b1 - m_b4) / (m_a1 - m_a4));
                m_middleButtomY = (int)(m_a1 * m_middleButtomX + m_b1);


                m_pointMiddleButtom = new Point(m_middleButtomX, m_middleButtomY);

                //右点交点pointMiddleRight
                m_middleRightX = (int)(-(m_b2 - m_b4) / (m_a2 - m_a4));
                m_middleRightY = (int)(m_a2 * m_middleRightX + m_b2);


                m_pointMiddleRight = new Point(m_middleRightX, m_middleRightY);

                // These are the inner edges of the four path bars. The top bar's lower edge and
                // the bottom bar's upper edge span the outer width. The left bar's right edge and
                // the right bar's left edge span the outer height. p_TestType 2 below sets the
                // same points.
                if (p_TestType == 0)//上下左右pathbar
                {
                    m_pointPathTopLB = new Point(m_horizontalFrameWidth, m_verticalFrameWidth + m_verticalPathWidth);
                    m_pointPathTopRB = new Point(touchWindowWidth - m_horizontalFrameWidth, m_verticalFrameWidth + m_verticalPathWidth);
                    m_pointPathRightLT = new Point(touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth, m_verticalFrameWidth);
                    m_pointPathRightLB = new Point(touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth, touchWindowHeight - m_verticalFrameWidth);
                    m_pointPathButtomRT = new Point(touchWindowWidth - m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth);
                    m_pointPathButtomLT = new Point(m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth);
                    m_pointPathLeftRT = new Point(m_horizontalFrameWidth + m_horizontalPathWidth, m_verticalFrameWidth);
                    m_pointPathLeftRB = new Point(m_horizontalFrameWidth + m_horizontalPathWidth, touchWindowHeight - m_verticalFrameWidth);
                }
                // Builds two arrows, each pointing from a corner of the frame toward the opposite
                // screen corner. Each arrow is defined along the x axis, rotated to the diagonal's
                // angle, and then moved to its anchor.
                if (p_TestType == 1)
                {
                    // Arrow length is one sixth of the width inside the frames. Example: (1000 −
                    // 40)/6 = 160.
                    x = (touchWindowWidth - (m_horizontalFrameWidth*2)) / 6;
                    m_LTRB_rotate_tailx = m_horizontalFrameWidth / 2;
                    m_LTRB_rotate_taily = m_verticalFrameWidth / 2;
                    // The unrotated arrow has its tail at the origin and its head at (x,0). Its
                    // two wing points sit W/30 back from the head and H/40 to either side.
                    // Example: (127, 15) and (127, −15), using integer division. linetail here
                    // serves only as the reference direction for the angle.
                    lineheadx = x;
                    lineheady = 0;
                    lineleftx = x - touchWindowWidth / 30;
                    lineleftys = touchWindowHeight / 40;
                    linerightx = x - (touchWindowWidth / 30);
                    linerighty = -(touchWindowHeight / 40);
                    linetailx = x;
                    linetaily = 0;
                    // Vector from the anchor, placed at the middle of the top-left frame corner
                    // (half-frame, half-frame), to the screen's bottom-right corner. Example:
                    // (1000 − 10, 600 − 10) = (990, 590).
                    tx = touchWindowWidth - m_LTRB_rotate_tailx;
                    ty = touchWindowHeight - m_LTRB_rotate_taily;
                    // n is the cosine of the angle between the reference (x,0) and that vector,
                    // taken as a dot product over the product of the lengths built with
                    // Module1.sqrt and Module1.pow. Because the reference has no y part, the
                    // result does not depend on x. Example: 990/1152.5 ≈ 0.859.
                    n = (linetailx * tx + linetaily * ty) / (Module1.sqrt(Module1.pow(linetailx, 2)
                        + Module1.pow(linetaily, 2)) * Module1.sqrt(Module1.pow(tx, 2)
                        + Module1.pow(ty, 2)));
                    c = Math.Acos(n);

                    // Math.Acos gives an angle in [0, π], so p is never negative. Applying [n −p;
                    // p n] then turns +x clockwise on screen, toward the bottom-right. Example
                    // head: (int)(160·0.859) + 10 = 147 and (int)(160·0.512) + 10 = 91.
                    p = Math.Sin((double)(c));
                    m_LTRB_rotate_headx = (int)(lineheadx * n + lineheady * -(p)) + m_LTRB_rotate_tailx;
                    m_LTRB_rotate_heady = (int)(lineheadx * (p) + lineheady * n) + m_LTRB_rotate_taily;

                    m_LTRB_rotate_leftx = (int)(lineleftx * n + lineleftys * (-(p))) + m_LTRB_rotate_tailx;
                    m_LTRB_rotate_lefty = (int)(lineleftx * p + lineleftys * n) + m_LTRB_rotate_taily;

                    m_LTRB_rotate_rightx = (int)(linerightx * n + linerighty * -(p)) + m_LTRB_rotate_tailx;
                    m_LTRB_rotate_righty = (int)(linerightx * p + linerighty * n) + m_LTRB_rotate_taily;


                    // The second arrow is anchored at the middle of the top-right frame corner and
                    // defined along −x. The signs of its wing y values are flipped so that the
                    // wings mirror the first arrow's.
                    m_RTLB_rotate_tailx = touchWindowWidth - m_horizontalFrameWidth / 2;
                    m_RTLB_rotate_taily = m_verticalFrameWidth / 2;
                    lineheadx = -x;
                    lineheady = 0;
                    lineleftx = -(x - touchWindowWidth / 30);
                    lineleftys = -(touchWindowHeight / 40);
                    linerightx = -(x - touchWindowWidth / 30);
                    linerighty = touchWindowHeight / 40;
                    linetailx = -x;
                    linetaily = 0;
                    // Vector from this anchor to the screen's bottom-left corner (0, H).
                    tx = 0 - m_RTLB_rotate_tailx;
                    ty = touchWindowHeight - m_RTLB_rotate_taily;
                    n = (linetailx * tx + linetaily * ty) / (Module1.sqrt(Module1.pow(linetailx, 2)
                        + Module1.pow(linetaily, 2)) * Module1.sqrt(Module1.pow(tx, 2)
                        + Module1.pow(ty, 2)));
                    c = Math.Acos(n);
                    // The angle from Acos is unsigned, so the rotation uses −c to turn the
                    // leftward arrow counter-clockwise on screen, toward the bottom-left. The new
                    // n equals the cosine already computed, since cos(−c) = cos(c).
                    p = Math.Sin((double)(-c));
                    n = Math.Cos((double)(-c));
                    m_RTLB_rotate_headx = (int)(lineheadx * n + lineheady * -(p)) + m_RTLB_rotate_tailx;
                    m_RTLB_rotate_heady = (int)(lineheadx * (p) + lineheady * n) + m_RTLB_rotate_taily;

                    m_RTLB_rotate_leftx = (int)(lineleftx * n + lineleftys * (-(p))) + m_RTLB_rotate_tailx;
                    m_RTLB_rotate_lefty = (int)(lineleftx * p + lineleftys * n) + m_RTLB_rotate_taily;

                    m_RTLB_rotate_rightx = (int)(linerightx * n + linerighty * -(p)) + m_RTLB_rotate_tailx;
                    m_RTLB_rotate_righty = (int)(linerightx * p + linerighty * n) + m_RTLB_rotate_taily;
                }
                // Sets the same path-bar edge points as p_TestType 0. The diagonal lines and
                // middle points above are shared by all test types in this subtype.
                if (p_TestType == 2)
                {
                    m_pointPathTopLB = new Point(m_horizontalFrameWidth, m_verticalFrameWidth + m_verticalPathWidth);
                    m_pointPathTopRB = new Point(touchWindowWidth - m_horizontalFrameWidth, m_verticalFrameWidth + m_verticalPathWidth);
                    m_pointPathRightLT = new Point(touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth, m_verticalFrameWidth);
                    m_pointPathRightLB = new Point(touchWindowWidth - m_horizontalFrameWidth - m_horizontalPathWidth, touchWindowHeight - m_verticalFrameWidth);
                    m_pointPathButtomRT = new Point(touchWindowWidth - m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth);
                    m_pointPathButtomLT = new Point(m_horizontalFrameWidth, touchWindowHeight - m_verticalFrameWidth - m_verticalPathWidth);
                    m_pointPathLeftRT = new Point(m_horizontalFrameWidth + m_horizontalPathWidth, m_verticalFrameWidth);
                    m_pointPathLeftRB = new Point(m_horizontalFrameWidth + m_horizontalPathWidth, touchWindowHeight - m_verticalFrameWidth);
                }
            }

            // Here the widths use a fixed multiplier and the ratio of the window to
            // m_MaxResolution instead of the physical size. Path and frame results are then built
            // per test type.
            if (p_SubType == 2)
            {
                // Example: m_PathWidth 10 on a 1920 px wide window with m_MaxResolutionWidth 3840
                // gives 10·3.779527559055·0.5 ≈ 18.9, truncated to 18.
                m_horizontalPathWidth = (int)(m_PathWidth * 3.779527559055 * (touchWindowWidth / (double)m_MaxResolutionWidth));
                m_verticalPathWidth = (int)(m_PathWidth * 3.779527559055 * (touchWindowHeight / (double)m_MaxResolutionHeight));
                m_horizontalFrameWidth = (int)(m_FrameWidth * 3.779527559055 * (touchWindowWidth / (double)m_MaxResolutionWidth));
                m_verticalFrameWidth = (int)(m_FrameWidth * 3.779527559055 * (touchWindowHeight / (double)m_MaxResolutionHeight));
                // These test types use diagonal bands whose edges run between the outer and inner
                // rectangles rather than from the screen border. The corner, line and middle-point
                // steps match subtype 1 in order: widths, then lines, then cross points, then
                // intersections.
                if (p_TestType == 0 || p_TestType == 1 || p_TestType == 3)
                {

                    m_pointOuterLTX = m_horizontalFrameWidth;
                    m_pointOuterLTY = m_verticalFrameWidth;

                    m_pointOuterRTX = touchWindowWidth - m_horizontalFrameWidth;
                    m_pointOuterRTY = m_verticalFrameWidth;

                    m_pointOuterLBX = m_horizontalFrameWidth;
                    m_pointOuterLBY = touchWindowHeight - m_verticalFrameWidth;


                    m_pointOuterRBX = touchWindowWidth - m_horizontalFrameWidth;
                    m_pointOuterRBY = touchWindowHeight - m_verticalFrameWidth;

                    m_pointInnerLTX = m_horizontalFrameWidth + m_horizontalPathWidth;
                    m_pointInnerLTY = m_verticalFrameWidth + m_verticalPathWidth;


                    m_pointInnerRTX = touchWindowWidth - (m_horizontalFrameWidth + m_horizontalPathWidth);
                    m_pointInnerRTY = m_verticalFrameWidth + m_verticalPathWidth;

                    m_pointInnerLBX = m_horizontalFrameWidth + m_horizontalPathWidth;
                    m_pointInnerLBY = touchWindowHeight - (m_verticalFrameWidth + m_verticalPathWidth);


                    m_pointInnerRBX = touchWindowWidth - (m_horizontalFrameWidth + m_horizontalPathWidth);
                    m_pointInnerRBY = touchWindowHeight - (m_verticalFrameWidth + m_verticalPathWidth);

                    horizcrossX =m_horizontalFrameWidth - (touchWindowWidth - (m_horizontalFrameWidth + m_horizontalPathWidth));
                    horizcrossY = m_verticalFrameWidth + m_verticalPathWidth - (touchWindowHeight - m_verticalFrameWidth);

                    m_a1 = horizcrossY / (double)horizcrossX;
                    m_b1 = m_verticalFrameWidth + m_verticalPathWidth - m_a1 * m_horizontalFrameWidth;

                    vercrossX = m_horizontalFrameWidth + m_horizontalPathWidth - (touchWindowWidth - m_horizontalFrameWidth);
                    vercrossY = m_verticalFrameWidth - (touchWindowHeight - (m_verticalFrameWidth + m_verticalPathWidth));
                    m_a2 = vercrossY / (double)vercrossX;
                    m_b2 = m_verticalFrameWidth - m_a2 * (m_horizontalFrameWidth + m_horizontalPathWidth);

                    vercrossX = touchWindowWidth - (m_horizontalFrameWidth + m_horizontalPathWidth) - m_horizontalFrameWidth;
                    vercrossY = m_verticalFrameWidth - (touchWindowHeight - (m_verticalFrameWidth + m_verticalPathWidth));
                    m_a3 = vercrossY / (double)vercrossX;
                    m_b3 = m_verticalFrameWidth - m_a3 * (touchWindowWidth - (m_horizontalFrameWidth + m_horizontalPathWidth));

                    horizcrossX = touchWindowWidth - m_horizontalFrameWidth - (m_horizontalFrameWidth + m_horizontalPathWidth);
                    horizcrossY = m_verticalFrameWidth + m_verticalPathWidth - (touchWindowHeight - m_verticalFrameWidth);
                    m_a4 = horizcrossY / (double)horizcrossX;
                    m_b4 = m_verticalFrameWidth + m_verticalPathWidth - m_a4 * (touchWindowWidth - m_horizontalFrameWidth);

                    // Cross points are now where each diagonal edge meets an inner-rectangle edge.
                    // For a vertical inner edge, x is fixed and y comes from the line. Example:
                    // LTB is x = 60, y = (int)(0.5652·60 + 48.70) = 82.
                    m_pointCrossLTBX = m_horizontalFrameWidth + m_horizontalPathWidth;
                    m_pointCrossLTBY = (int)(m_a1 * m_pointCrossLTBX + m_b1);
                    m_pointCrossLTRY = m_verticalFrameWidth + m_verticalPathWidth;
                    // For a horizontal inner edge, y is fixed and x is solved as (y − b)/a.
                    // Example: LTR is y = 60, x = (60 + 13.91)/0.5652 ≈ 130.8, which becomes 130.
                    // A zero slope would leave this division without a finite result.
                    m_pointCrossLTRX = (int)((m_pointCrossLTRY - m_b2) / m_a2);

                    m_pointCrossRTBX = touchWindowWidth - (m_horizontalFrameWidth + m_horizontalPathWidth);
                    m_pointCrossRTBY = (int)(m_a4 * m_pointCrossRTBX + m_b4);
                    m_pointCrossRTLY = m_verticalFrameWidth + m_verticalPathWidth;
                    m_pointCrossRTLX = (int)((m_pointCrossRTLY - m_b3) / m_a3);

                    m_pointCrossLBTX = m_horizontalFrameWidth + m_horizontalPathWidth;
                    m_pointCrossLBTY = (int)(m_a3 * m_pointCrossLBTX + m_b3);
                    m_pointCrossLBRY = touchWindowHeight - (m_verticalFrameWidth + m_verticalPathWidth);
                    m_pointCrossLBRX = (int)((m_pointCrossLBRY - m_b4) / (m_a4));

                    m_pointCrossRBLY = touchWindowHeight - (m_verticalFrameWidth + m_verticalPathWidth);
                    m_pointCrossRBLX = (int)((m_pointCrossRBLY - m_b1) / m_a1);
                    m_pointCrossRBTX = touchWindowWidth - (m_horizontalFrameWidth + m_horizontalPathWidth);
                    m_pointCrossRBTY = (int)(m_a2 * m_pointCrossRBTX + m_b2);

                    m_pointOuterLT = new Point(m_pointOuterLTX, m_pointOuterLTY);
                    m_pointOuterRT = new Point(m_pointOuterRTX, m_pointOuterRTY);
                    m_pointOuterLB = new Point(m_pointOuterLBX, m_pointOuterLBY);
                    m_pointOuterRB = new Point(m_pointOuterRBX, m_pointOuterRBY);

                    m_pointInnerLT = new Point(m_pointInnerLTX, m_pointInnerLTY);
                    m_pointInnerRT = new Point(m_pointInnerRTX, m_pointInnerRTY);
                    m_pointInnerLB = new Point(m_pointInnerLBX, m_pointInnerLBY);
                    m_pointInnerRB = new Point(m_pointInnerRBX, m_pointInnerRBY);
                    m_pointCrossLTB = new Point(m_pointCrossLTBX, m_pointCrossLTBY);
                    m_pointCrossLTR = new Point(m_pointCrossLTRX, m_pointCrossLTRY);

                    m_pointCrossRTB = new Point(m_pointCrossRTBX, m_pointCrossRTBY);
                    m_pointCrossRTL = new Point(m_pointCrossRTLX, m_pointCrossRTLY);

                    m_pointCrossLBT = new Point(m_pointCrossLBTX, m_pointCrossLBTY);
                    m_pointCrossLBR = new Point(m_pointCrossLBRX, m_pointCrossLBRY);

                    m_pointCrossRBL = new Point(m_pointCrossRBLX, m_pointCrossRBLY);
                    m_pointCrossRBT = new Point(m_pointCrossRBTX, m_pointCrossRBTY);

                    //上点交点pointMiddleUp
                    m_middleUpX = (int)(-(m_b2 - m_b3) / (m_a2 - m_a3));
                    // The middle points use the same pairings as subtype 1: up is 2∩3, left is
                    // 1∩3, bottom is 1∩4 and right is 2∩4. Each y comes from the first line of the
                    // pair at the truncated x.
                    m_middleUpY = (int)(m_a2 * m_middleUpX + m_b2);
                    m_pointMiddleUp = new Point(m_middleUpX, m_middleUpY);

                    //左点交点pointMiddleLeft
                    m_middleLeftX = (int)(-(m_b1 - m_b3) / (m_a1 - m_a3));
                    m_middleLeftY = (int)(m_a1 * m_middleLeftX + m_b1);
                    m_pointMiddleLeft = new Point(m_middleLeftX, m_middleLeftY);

                    //下点交点pointMiddleButtom
                    m_middleButtomX = (int)(-(m_b1 - m_b4) / (m_a1 - m_a4));
                    m_middleButtomY = (int)(m_a1 * m_middleButtomX + m_b1);
                    m_pointMiddleButtom = new Point(m_middleButtomX, m_middleButtomY);

                    //右点交点pointMiddleRight
                    m_middleRightX = (int)(-(m_b2 - m_b4) / (m_a2 - m_a4));
                    m_middleRightY = (int)(m_a2 * m_middleRightX + m_b2);
                    m_pointMiddleRight = new Point(m_middleRightX, m_middleRightY);
                    #region buttom-up rotate
                    // Arrow length is a quarter of the window width. The pivot (tz, ty) is the
                    // screen origin, so unlike subtype 1 the tail is rotated along with the rest
                    // of the arrow.
                    x = (touchWindowWidth ) / 4;
                    tz = 0;
                    ty = 0;

                    //上
                    lineheadx = m_horizontalPathWidth * 3 + x;
                    lineheady = (int)(m_verticalPathWidth * (1.5));
                    linetailx = m_horizontalPathWidth * 3;
                    linetaily = (int)(m_verticalPathWidth * (1.5));
                    // The unrotated arrow runs along y = 1.5·vertical path, starting 3 path widths
                    // from the origin. Its wings sit at 0.9 of the length, one path width above
                    // and below. x·9/10 multiplies before the integer division. Example: 480·9/10
                    // = 432.
                    lineleftx = m_horizontalPathWidth * 3 + x * 9 / 10;
                    lineleftys = (int)(m_verticalPathWidth * (1.5) - m_verticalPathWidth * (0.5));
                    linerightx = m_horizontalPathWidth * 3 + x * 9 / 10;
                    linerighty = (int)(m_verticalPathWidth * (1.5) + m_verticalPathWidth * (0.5));


                    // The reference (x, 0) and the screen diagonal (W, H) set the rotation angle,
                    // so the arrow ends up parallel to the top-left to bottom-right diagonal and
                    // offset from it by the 1.5 path widths.
                    A = x;
                    B = 0;

                    D = touchWindowWidth;
                    E = touchWindowHeight;
                    b = (A * D + B * E) / (Module1.sqrt(Module1.pow(A, 2)
                        + Module1.pow(B, 2)) * Module1.sqrt(Module1.pow(D, 2)
                        + Module1.pow(E, 2)));
                    c = Math.Acos(b);
                    m = Math.Sin((double)(c));
                    // Rotation by +c, then translation by the pivot. Example, with W=1920, H=1080
                    // and paths 18: cos ≈ 0.8716 and sin ≈ 0.4903. The tail (54,27) maps to
                    // (33,50) and the head (534,27) maps to (452,285).
                    m_LTRB_rotate_headx = (int)(lineheadx * b + lineheady * -(m)) + tz;
                    m_LTRB_rotate_heady = (int)(lineheadx * (m) + lineheady * b) + ty;

                    m_LTRB_rotate_tailx = (int)(linetailx * b + linetaily * -(m)) + tz;
                    m_LTRB_rotate_taily = (int)(linetailx * m + linetaily * b) + ty;

                    m_LTRB_rotate_leftx = (int)(lineleftx * b + lineleftys * (-(m))) + tz;
                    m_LTRB_rotate_lefty = (int)(lineleftx * m + lineleftys * b) + ty;

                    m_LTRB_rotate_rightx = (int)(linerightx * b + linerighty * -(m)) + tz;
                    m_LTRB_rotate_righty = (int)(linerightx * m + linerighty * b) + ty;
                    #endregion
                    #region up-buttom rotate
                    // The pivot of the second arrow is the top-right screen corner (W, 0).
                    M = touchWindowWidth;
                    N = 0;

                    lineheadx = -(m_horizontalPathWidth * 3 + x);
                    lineheady = (int)(m_verticalPathWidth * (1.5));
                    linetailx = -(m_horizontalPathWidth * 3);
                    linetaily = (int)(m_verticalPathWidth * (1.5));
                    lineleftx = -(m_horizontalPathWidth * 3 + x * 9 / 10);
                    // The arrow is mirrored along −x. Its left wing is at 2 path widths and its
                    // right wing at 1, the reverse of the first arrow, so the wings keep their
                    // sides after mirroring.
                    lineleftys = m_verticalPathWidth * (2);
                    linerightx = -(m_horizontalPathWidth * 3 + x * 9 / 10);
                    linerighty = m_verticalPathWidth * (1);

                    // The reference (−x, 0) and the vector from (W,0) to the bottom-left corner
                    // (0,H) set the angle along the other diagonal.
                    A = -x;
                    B = 0;

                    D = 0 - M;
                    E = touchWindowHeight - N;
                    b = (A * D + B * E) / (Module1.sqrt(Module1.pow(A, 2)
                        + Module1.pow(B, 2)) * Module1.sqrt(Module1.pow(D, 2)
                        + Module1.pow(E, 2)));
                    c = Math.Acos(b);
                    // As in subtype 1, −c turns the leftward arrow counter-clockwise on screen
                    // toward the bottom-left, and b is reset to cos(−c), which equals the cosine
                    // above.
                    m = Math.Sin((double)(-c));
                    b = Math.Cos((double)(-c));
                    m_RTLB_rotate_headx = (int)(lineheadx * b + lineheady * -(m)) + M;
                    m_RTLB_rotate_heady = (int)(lineheadx * (m) + lineheady * b) + N;

                    m_RTLB_rotate_tailx = (int)(linetailx * b + linetaily * -(m)) + M;
                    m_RTLB_rotate_taily = (int)(linetailx * m + linetaily * b) + N;

                    m_RTLB_rotate_leftx = (int)(lineleftx * b + lineleftys * (-(m))) + M;
                    m_RTLB_rotate_lefty = (int)(lineleftx * m + lineleftys * b) + N;

                    m_RTLB_rotate_rightx = (int)(linerightx * b + linerighty * -(m)) + M;
                    m_RTLB_rotate_righty = (int)(linerightx * m + linerighty * b) + N;
                    #endregion

                }
                // Diagonal band edges here run from the screen border, as in subtype 1. The outer
                // and inner corner points are not set on this branch.
                if (p_TestType == 2)
                {
                    // Same border cross points as subtype 1, one frame width from each corner,
                    // using the widths from this subtype's scaling.
                    m_pointCrossLTBX = 0;
                    m_pointCrossLTBY = m_verticalFrameWidth;
                    m_pointCrossLTRY = 0;
                    m_pointCrossLTRX = m_horizontalFrameWidth;



                    m_pointCrossRTBX = touchWindowWidth;
                    m_pointCrossRTBY = m_verticalFrameWidth;
                    m_pointCrossRTLY = 0;
                    m_pointCrossRTLX = touchWindowWidth - m_horizontalFrameWidth;


                    m_pointCrossLBTX = 0;
                    m_pointCrossLBTY = touchWindowHeight - m_verticalFrameWidth;
                    m_pointCrossLBRY = touchWindowHeight;
                    m_pointCrossLBRX = m_horizontalFrameWidth;


                    m_pointCrossRBLY = touchWindowHeight;
                    m_pointCrossRBLX = touchWindowWidth - m_horizontalFrameWidth;
                    m_pointCrossRBTX = touchWindowWidth;
                    m_pointCrossRBTY = touchWindowHeight - m_verticalFrameWidth;


                    m_pointCrossLTB = new Point(m_pointCrossLTBX, m_pointCrossLTBY);

                    m_pointCrossLTR = new Point(m_pointCrossLTRX, m_pointCrossLTRY);


                    m_pointCrossRTB = new Point(m_pointCrossRTBX, m_pointCrossRTBY);

                    m_pointCrossRTL = new Point(m_pointCrossRTLX, m_pointCrossRTLY);


                    m_pointCrossLBT = new Point(m_pointCrossLBTX, m_pointCrossLBTY);

                    m_pointCrossLBR = new Point(m_pointCrossLBRX, m_pointCrossLBRY);


                    m_pointCrossRBL = new Point(m_pointCrossRBLX, m_pointCrossRBLY);

                    m_pointCrossRBT = new Point(m_pointCrossRBTX, m_pointCrossRBTY);

                    vercrossX = 0 - (touchWindowWidth - m_horizontalFrameWidth);
                    vercrossY = m_verticalFrameWidth - touchWindowHeight;
                    m_a1 = vercrossY / (double)vercrossX;
                    m_b1 = m_verticalFrameWidth - m_a1 * 0d;

                    vercrossX = m_horizontalFrameWidth - touchWindowWidth;
                    vercrossY = 0 - (touchWindowHeight - m_verticalFrameWidth);
                    m_a2 = vercrossY / (double)vercrossX;
                    m_b2 = 0d - (m_a2) * m_horizontalFrameWidth;

                    vercrossX = touchWindowWidth - m_horizontalFrameWidth;
                    vercrossY = 0 - (touchWindowHeight - m_verticalFrameWidth);
                    m_a3 = vercrossY / (double)vercrossX;
                    m_b3 = 0d - (m_a3) * (touchWindowWidth - m_horizontalFrameWidth);


                    horizcrossX = touchWindowWidth - m_horizontalFrameWidth;
                    horizcrossY = m_verticalFrameWidth - touchWindowHeight;
                    m_a4 = horizcrossY / (double)horizcrossX;
                    m_b4 = m_verticalFrameWidth - m_a4 * touchWindowWidth;

                    // Same intersection pairings and truncation as the other branches.
                    m_middleUpX = (int)(-(m_b2 - m_b3) / (m_a2 - m_a3));
                    m_middleUpY = (int)(m_a2 * m_middleUpX + m_b2);
                    m_pointMiddleUp = new Point(m_middleUpX, m_middleUpY);

                    m_middleLeftX = (int)(-(m_b1 - m_b3) / (m_a1 - m_a3));
                    m_middleLeftY = (int)(m_a1 * m_middleLeftX + m_b1);
                    m_pointMiddleLeft = new Point(m_middleLeftX, m_middleLeftY);


                    m_middleButtomX = (int)(-(m_b1 - m_b4) / (m_a1 - m_a4));
                    m_middleButtomY = (int)(m_a1 * m_middleButtomX + m_b1);
                    m_pointMiddleButtom = new Point(m_middleButtomX, m_middleButtomY);

                    //右点交点pointMiddleRight
                    m_middleRightX = (int)(-(m_b2 - m_b4) / (m_a2 - m_a4));
                    m_middleRightY = (int)(m_a2 * m_middleRightX + m_b2);
                    m_pointMiddleRight = new Point(m_middleRightX, m_middleRightY);
                    #region buttom-up rotate
                    // The two arrows are built exactly as in the p_TestType 0, 1 and 3 branch,
                    // with a quarter-width length, a pivot at the origin and then at (W,0), and
                    // rotation toward each diagonal.
                    x = (touchWindowWidth ) / 4;
                    tz = 0;
                    ty = 0;

                    //上
                    lineheadx = m_horizontalPathWidth * 3 + x;
                    lineheady = (int)(m_verticalPathWidth * (1.5));
                    linetailx = m_horizontalPathWidth * 3;
                    linetaily = (int)(m_verticalPathWidth * (1.5));
                    lineleftx = m_horizontalPathWidth * 3 + x * 9 / 10;
                    lineleftys = (int)(m_verticalPathWidth * (1.5) - m_verticalPathWidth * (0.5));
                    linerightx = m_horizontalPathWidth * 3 + x * 9 / 10;
                    linerighty = (int)(m_verticalPathWidth * (1.5) + m_verticalPathWidth * (0.5));


                    A = x;
                    B = 0;

                    D = touchWindowWidth;
                    E = touchWindowHeight;
                    b = (A * D + B * E) / (Module1.sqrt(Module1.pow(A, 2)
                        + Module1.pow(B, 2)) * Module1.sqrt(Module1.pow(D, 2)
                        + Module1.pow(E, 2)));
                    c = Math.Acos(b);
                    m = Math.Sin((double)(c));
                    m_LTRB_rotate_headx = (int)(lineheadx * b + lineheady * -(m)) + tz;
                    m_LTRB_rotate_heady = (int)(lineheadx * (m) + lineheady * b) + ty;

                    m_LTRB_rotate_tailx = (int)(linetailx * b + linetaily * -(m)) + tz;
                    m_LTRB_rotate_taily = (int)(linetailx * m + linetaily * b) + ty;

                    m_LTRB_rotate_leftx = (int)(lineleftx * b + lineleftys * (-(m))) + tz;
                    m_LTRB_rotate_lefty = (int)(lineleftx * m + lineleftys * b) + ty;

                    m_LTRB_rotate_rightx = (int)(linerightx * b + linerighty * -(m)) + tz;
                    m_LTRB_rotate_righty = (int)(linerightx * m + linerighty * b) + ty;
                    #endregion
                    #region up-buttom rotate
                    M = touchWindowWidth;
                    N = 0;

                    lineheadx = -(m_horizontalPathWidth * 3 + x);
                    lineheady = (int)(m_verticalPathWidth * (1.5));
                    linetailx = -(m_horizontalPathWidth * 3);
                    linetaily = (int)(m_verticalPathWidth * (1.5));
                    lineleftx = -(m_horizontalPathWidth * 3 + x * 9 / 10);
                    lineleftys = m_verticalPathWidth * (2);
                    linerightx = -(m_horizontalPathWidth * 3 + x * 9 / 10);
                    linerighty = m_verticalPathWidth * (1);

                    A = -x;
                    B = 0;

                    D = 0 - M;
                    E = touchWindowHeight - N;
                    b = (A * D + B * E) / (Module1.sqrt(Module1.pow(A, 2)
                        + Module1.pow(B, 2)) * Module1.sqrt(Module1.pow(D, 2)
                        + Module1.pow(E, 2)));
                    c = Math.Acos(b);
                    m = Math.Sin((double)(-c));
                    b = Math.Cos((double)(-c));
                    m_RTLB_rotate_headx = (int)(lineheadx * b + lineheady * -(m)) + M;
                    m_RTLB_rotate_heady = (int)(lineheadx * (m) + lineheady * b) + N;

                    m_RTLB_rotate_tailx = (int)(linetailx * b + linetaily * -(m)) + M;
                    m_RTLB_rotate_taily = (int)(linetailx * m + linetaily * b) + N;

                    m_RTLB_rotate_leftx = (int)(lineleftx * b + lineleftys * (-(m))) + M;
                    m_RTLB_rotate_lefty = (int)(lineleftx * m + lineleftys * b) + N;

                    m_RTLB_rotate_rightx = (int)(linerightx * b + linerighty * -(m)) + M;
                    m_RTLB_rotate_righty = (int)(linerightx * m + linerighty * b) + N;
                    #endregion

                }
            }
            // Only the circle widths are computed here, from m_PathWidth with the same scaling as
            // subtype 2. No frame, path, line or arrow fields are updated.
            if (p_SubType == 3)
            {
                // Example: m_PathWidth 10 with the window height equal to m_MaxResolutionHeight
                // gives 37.795, truncated to 37.
                m_horizontalCircleWidth = (int)(m_PathWidth * 3.779527559055 * (touchWindowWidth / (double)m_MaxResolutionWidth));
                m_verticalCircleWidth = (int)(m_PathWidth * 3.779527559055 * (touchWindowHeight / (double)m_MaxResolutionHeight));
            }
        }
    }
}
