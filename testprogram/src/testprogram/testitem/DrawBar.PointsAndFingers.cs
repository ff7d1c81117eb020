/*
 * Draws feedback for a four-corner touch check onto trackedTouchesGfx, tests whether a point lies
 * inside a circle, writes a ten-finger test title, and runs an external drawing-test program whose
 * console output sets m_Result. The four-corner routine paints circles at the window corners,
 * numbered 1 to 4 (top-left, top-right, bottom-right, bottom-left). It fills a finished corner
 * green, a failed one red, and leaves a pending one as a white outline with its digit.
 * CallIndependentDrawTest builds a path from m_ExecutionFileName and passes the class's drawing
 * settings as arguments. It sets m_Result to 100 when the output contains "PASS", and to 999
 * otherwise, with an error code and message added when the file is missing. All these methods work
 * through fields of the partial class, mainly the window size, the circle size and the shared
 * Graphics.
 */
using System;
using System.IO;

namespace testprogram.testitem
{
    public partial class DrawBar:TestItem
    {
        /// <summary>
        /// Stage (0 to 3) and Pass choose what to draw. With Pass true, Stage is the number of
        /// corners already done, filled green in the order 1, 2, 3. With Pass false, corner Stage+1
        /// is filled red and the earlier ones green; for example, Stage 2 with Pass false gives
        /// green 1 and 2, red 3 and an outlined 4. A Stage outside 0 to 3 draws nothing but still
        /// disposes the drawing objects. m_TestType is not read here.
        /// </summary>
        public void  new_update_drawing_four_points_check(int m_TestType, int Stage, bool Pass)
        {
            System.Drawing.Pen blackPen = null;
            System.Drawing.Font drawFont = null;
            System.Drawing.StringFormat drawFormat = null;
            System.Drawing.Brush whiteBrush = null;
            System.Drawing.Brush greenBrush = null;
            System.Drawing.Brush redBrush = null;
            System.Drawing.Brush blackBrush = null;
            // Each corner box is m_horizontalCircleWidth by m_verticalCircleWidth and sits flush
            // against two window edges. For example, with an 800x600 window and a 100x100 circle,
            // bottomRight starts at (700, 500) and topRight starts at (700, 0).
            System.Drawing.Rectangle topLeft = new System.Drawing.Rectangle(0, 0, m_horizontalCircleWidth, m_verticalCircleWidth);
            System.Drawing.Rectangle bottomRight = new System.Drawing.Rectangle(touchWindowWidth - m_horizontalCircleWidth, touchWindowHeight - m_verticalCircleWidth, m_horizontalCircleWidth, m_verticalCircleWidth);
            System.Drawing.Rectangle topRight = new System.Drawing.Rectangle(touchWindowWidth - m_horizontalCircleWidth, 0, m_horizontalCircleWidth, m_verticalCircleWidth);
            System.Drawing.Rectangle bottomLeft = new System.Drawing.Rectangle(0, touchWindowHeight - m_verticalCircleWidth, m_horizontalCircleWidth, m_verticalCircleWidth);

            // Despite its name, this pen draws a white outline 3 pixels wide, which shows on the
            // black fills used in stage 0.
            blackPen = new System.Drawing.Pen(System.Drawing.Color.White, 3);
            // The font size uses integer math at two thirds of the circle width, so a width of 100
            // gives 66. A width below 2 gives 0, which System.Drawing.Font rejects.
            drawFont = new System.Drawing.Font("Arial", m_horizontalCircleWidth * 2 / 3);
            drawFormat = new System.Drawing.StringFormat();
            // Centering on both axes puts each digit in the middle of its circle's bounding box.
            drawFormat.Alignment = System.Drawing.StringAlignment.Center;
            drawFormat.LineAlignment = System.Drawing.StringAlignment.Center;
            whiteBrush = new System.Drawing.SolidBrush(System.Drawing.Color.White);
            greenBrush = new System.Drawing.SolidBrush(System.Drawing.Color.GreenYellow);
            redBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Red);
            blackBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);

            switch (Stage)
            {
                case 0:
                    if (Pass == true)
                    {
                        // Stage 0 with Pass true is the only case that fills all four circles
                        // black before drawing outlines and digits. This covers any green or red
                        // left from an earlier run.
                        trackedTouchesGfx.FillEllipse(blackBrush, topLeft);
                        trackedTouchesGfx.FillEllipse(blackBrush, bottomRight);
                        trackedTouchesGfx.FillEllipse(blackBrush, topRight);
                        trackedTouchesGfx.FillEllipse(blackBrush, bottomLeft);
                        trackedTouchesGfx.DrawEllipse(blackPen, topLeft);
                        trackedTouchesGfx.DrawEllipse(blackPen, bottomRight);
                        trackedTouchesGfx.DrawEllipse(blackPen, topRight);
                        trackedTouchesGfx.DrawEllipse(blackPen, bottomLeft);

                        // Each label rectangle has the same bounds as its ellipse, so the centered
                        // digit lands inside the circle.
                        System.Drawing.RectangleF topLeftRectangle = new System.Drawing.RectangleF(0, 0, m_horizontalCircleWidth, m_verticalCircleWidth);
                        trackedTouchesGfx.DrawString("1", drawFont, whiteBrush, topLeftRectangle, drawFormat);

                        System.Drawing.RectangleF topRightRectangle = new System.Drawing.RectangleF(touchWindowWidth - m_horizontalCircleWidth, 0, m_horizontalCircleWidth, m_verticalCircleWidth);
                        trackedTouchesGfx.DrawString("2", drawFont, whiteBrush, topRightRectangle, drawFormat);

                        System.Drawing.RectangleF bottomRightRectangle = new System.Drawing.RectangleF(touchWindowWidth - m_horizontalCircleWidth, touchWindowHeight - m_verticalCircleWidth, m_horizontalCircleWidth, m_verticalCircleWidth);
                        trackedTouchesGfx.DrawString("3", drawFont, whiteBrush, bottomRightRectangle, drawFormat);

                        System.Drawing.RectangleF bottomLeftRectangle = new System.Drawing.RectangleF(0, touchWindowHeight - m_verticalCircleWidth, m_horizontalCircleWidth, m_verticalCircleWidth);
                        trackedTouchesGfx.DrawString("4", drawFont, whiteBrush, bottomLeftRectangle, drawFormat);

                        // A pass pauses 300 ms; every failure branch pauses 1000 ms, so the red
                        // mark stays on screen longer before the caller goes on.
                        Module1.Sleep(300);
                    }
                    else
                    {
                        // A failure on corner 1 paints it red and draws no digit there. The other
                        // three keep their outlines and digits.
                        trackedTouchesGfx.FillEllipse(redBrush, topLeft);
                        trackedTouchesGfx.DrawEllipse(blackPen, bottomRight);
                        trackedTouchesGfx.DrawEllipse(blackPen, topRight);
                        trackedTouchesGfx.DrawEllipse(blackPen, bottomLeft);

                        System.Drawing.RectangleF topRightRectangle = new System.Drawing.RectangleF(
                            touchWindowWidth - m_horizontalCircleWidth, 0, m_horizontalCircleWidth, m_verticalCircleWidth
                            );
                        trackedTouchesGfx.DrawString("2", drawFont, whiteBrush, topRightRectangle, drawFormat);

                        System.Drawing.RectangleF bottomRightRectangle = new System.Drawing.RectangleF(
                            touchWindowWidth - m_horizontalCircleWidth, touchWindowHeight - m_verticalCircleWidth,
                            m_horizontalCircleWidth, m_verticalCircleWidth
                            );
                        trackedTouchesGfx.DrawString("3", drawFont, whiteBrush, bottomRightRectangle, drawFormat);

                        System.Drawing.RectangleF bottomLeftRectangle = new System.Drawing.RectangleF(
                            0, touchWindowHeight - m_verticalCircleWidth, m_horizontalCircleWidth, m_verticalCircleWidth
                            );
                        trackedTouchesGfx.DrawString("4", drawFont, whiteBrush, bottomLeftRectangle, drawFormat);

                        Module1.Sleep(1000);
                    }
                    break;
                case 1:
                    if (Pass == true)
                    {
                        // Once corner 1 passes it is filled green with no digit, and corners 2 to
                        // 4 are redrawn as pending.
                        trackedTouchesGfx.FillEllipse(greenBrush, topLeft);
                        trackedTouchesGfx.DrawEllipse(blackPen, bottomRight);
                        trackedTouchesGfx.DrawEllipse(blackPen, topRight);
                        trackedTouchesGfx.DrawEllipse(blackPen, bottomLeft);

                        System.Drawing.RectangleF topRightRectangle = new System.Drawing.RectangleF(
                            touchWindowWidth - m_horizontalCircleWidth, 0, m_horizontalCircleWidth, m_verticalCircleWidth
                            );
                        trackedTouchesGfx.DrawString("2", drawFont, whiteBrush, topRightRectangle, drawFormat);

                        System.Drawing.RectangleF bottomRightRectangle = new System.Drawing.RectangleF(
                            touchWindowWidth - m_horizontalCircleWidth, touchWindowHeight - m_verticalCircleWidth,
                            m_horizontalCircleWidth, m_verticalCircleWidth
                            );
                        trackedTouchesGfx.DrawString("3", drawFont, whiteBrush, bottomRightRectangle, drawFormat);

                        System.Drawing.RectangleF bottomLeftRectangle = new System.Drawing.RectangleF(
                            0, touchWindowHeight - m_verticalCircleWidth, m_horizontalCircleWidth, m_verticalCircleWidth
                            );
                        trackedTouchesGfx.DrawString("4", drawFont, whiteBrush, bottomLeftRectangle, drawFormat);

                        Module1.Sleep(300);
                    }
                    else
                    {
                        // A failure at stage 1 belongs to corner 2 (topRight), which turns red.
                        // Corner 1 stays green.
                        trackedTouchesGfx.FillEllipse(greenBrush, topLeft);
                        trackedTouchesGfx.DrawEllipse(blackPen, bottomRight);
                        trackedTouchesGfx.FillEllipse(redBrush, topRight);
                        trackedTouchesGfx.DrawEllipse(blackPen, bottomLeft);

                        System.Drawing.RectangleF bottomRightRectangle = new System.Drawing.RectangleF(
                            touchWindowWidth - m_horizontalCircleWidth, touchWindowHeight - m_verticalCircleWidth,
                            m_horizontalCircleWidth, m_verticalCircleWidth
                            );
                        trackedTouchesGfx.DrawString("3", drawFont, whiteBrush, bottomRightRectangle, drawFormat);

                        System.Drawing.RectangleF bottomLeftRectangle = new System.Drawing.RectangleF(
                            0, touchWindowHeight - m_verticalCircleWidth, m_horizontalCircleWidth, m_verticalCircleWidth
                            );
                        trackedTouchesGfx.DrawString("4", drawFont, whiteBrush, bottomLeftRectangle, drawFormat);

                        Module1.Sleep(1000);
                    }
                    break;
                case 2:
                    if (Pass == true)
                    {
                        // After two passes, corners 1 and 2 are green and only digits 3 and 4
                        // remain.
                        trackedTouchesGfx.FillEllipse(greenBrush, topLeft);
                        trackedTouchesGfx.DrawEllipse(blackPen, bottomRight);
                        trackedTouchesGfx.FillEllipse(greenBrush, topRight);
                        trackedTouchesGfx.DrawEllipse(blackPen, bottomLeft);

                        System.Drawing.RectangleF bottomRightRectangle = new System.Drawing.RectangleF(
                            touchWindowWidth - m_horizontalCircleWidth, touchWindowHeight - m_verticalCircleWidth,
                            m_horizontalCircleWidth, m_verticalCircleWidth
                            );
                        trackedTouchesGfx.DrawString("3", drawFont, whiteBrush, bottomRightRectangle, drawFormat);

                        System.Drawing.RectangleF bottomLeftRectangle = new System.Drawing.RectangleF(
                            0, touchWindowHeight - m_verticalCircleWidth, m_horizontalCircleWidth, m_verticalCircleWidth
                            );
                        trackedTouchesGfx.DrawString("4", drawFont, whiteBrush, bottomLeftRectangle, drawFormat);

                        Module1.Sleep(300);
                    }
                    else
                    {
                        trackedTouchesGfx.FillEllipse(greenBrush, topLeft);
                        // A failure at stage 2 marks corner 3, which is bottomRight, in red.
                        trackedTouchesGfx.FillEllipse(redBrush, bottomRight);
                        trackedTouchesGfx.FillEllipse(greenBrush, topRight);
                        trackedTouchesGfx.DrawEllipse(blackPen, bottomLeft);

                        System.Drawing.RectangleF bottomLeftRectangle = new System.Drawing.RectangleF(
                            0, touchWindowHeight - m_verticalCircleWidth, m_horizontalCircleWidth, m_verticalCircleWidth
                            );
                        trackedTouchesGfx.DrawString("4", drawFont, whiteBrush, bottomLeftRectangle, drawFormat);

                        Module1.Sleep(1000);
                    }
                    break;
                case 3:
                    if (Pass == true)
                    {
                        // With Pass true at stage 3, corners 1 to 3 are green and corner 4 is
                        // still outlined. No branch here fills all four green.
                        trackedTouchesGfx.FillEllipse(greenBrush, topLeft);
                        trackedTouchesGfx.FillEllipse(greenBrush, bottomRight);
                        trackedTouchesGfx.FillEllipse(greenBrush, topRight);
                        trackedTouchesGfx.DrawEllipse(blackPen, bottomLeft);

                        System.Drawing.RectangleF bottomLeftRectangle = new System.Drawing.RectangleF(
                            0, touchWindowHeight - m_verticalCircleWidth, m_horizontalCircleWidth, m_verticalCircleWidth
                            );
                        trackedTouchesGfx.DrawString("4", drawFont, whiteBrush, bottomLeftRectangle, drawFormat);

                        Module1.Sleep(300);
                    }
                    else
                    {
                        trackedTouchesGfx.FillEllipse(greenBrush, topLeft);
                        trackedTouchesGfx.FillEllipse(greenBrush, bottomRight);
                        trackedTouchesGfx.FillEllipse(greenBrush, topRight);
                        // A failure at stage 3 marks corner 4 (bottomLeft) red. No digits are
                        // drawn in this state.
                        trackedTouchesGfx.FillEllipse(redBrush, bottomLeft);

                        Module1.Sleep(1000);
                    }
                    break;
                default:
                    break;
            }
            // Every object created above is disposed on each path through the switch, including
            // the default case.
            blackPen.Dispose(); drawFont.Dispose(); drawFormat.Dispose(); whiteBrush.Dispose(); greenBrush.Dispose(); redBrush.Dispose(); blackBrush.Dispose();
        }

        /// <summary>
        /// Compares the squared distance with the squared radius, which avoids a square root. A
        /// point on the rim counts as inside: center (0,0), point (3,4) and radius 5 give
        /// 9+16=25&lt;=25, so it is true. Because the radius is squared, a negative radius acts
        /// like its absolute value.
        /// </summary>
        public Boolean CheckPointsInCircle(int ox, int oy, int x, int y, int radius)
        {
            if (Math.Pow((ox - x), 2) + Math.Pow((oy - y), 2) <= Math.Pow(radius, 2))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the title in white, 30-point Arial, centered in a 500x100 box whose top edge is
        /// 100 pixels down. Nothing else is drawn on trackedTouchesGfx here.
        /// </summary>
        public void update_drawing_ten_fingers_check()
        {
            System.Drawing.Pen blackPen = null;
            System.Drawing.Font drawFont = null;
            System.Drawing.StringFormat drawFormat = null;
            System.Drawing.Brush whiteBrush = null;

            blackPen = new System.Drawing.Pen(System.Drawing.Color.White, 3);
            drawFont = new System.Drawing.Font("Arial", 30);
            drawFormat = new System.Drawing.StringFormat();
            drawFormat.Alignment = System.Drawing.StringAlignment.Center;
            drawFormat.LineAlignment = System.Drawing.StringAlignment.Center;
            whiteBrush = new System.Drawing.SolidBrush(System.Drawing.Color.White);

            // The box is centered horizontally: a window 1000 wide gives x from 250 to 750. On a
            // window narrower than 500, x becomes negative and the text may be clipped.
            System.Drawing.RectangleF topRectangle = new System.Drawing.RectangleF(touchWindowWidth / 2 - 250, 100, 500, 100);
            trackedTouchesGfx.DrawString("Ten Fingers Test", drawFont, whiteBrush, topRectangle, drawFormat);
            blackPen.Dispose(); drawFont.Dispose(); drawFormat.Dispose(); whiteBrush.Dispose();
         }

        /// <summary>
        /// Finds the program named by m_ExecutionFileName, runs it hidden with the drawing settings
        /// as arguments, and waits for it to finish. m_Result is set from its standard output. The
        /// call blocks the calling thread until the child process exits.
        /// </summary>
        public void CallIndependentDrawTest()
        {
            Boolean Booln_FileExist = true;
            string FileName = null, FileName_temp = null;
            string FilePath = null;
            System.Diagnostics.Process p = null;
            int pos_colon = 0, pos_slash = 0;
            string Output = null;
            Module1.ConsoleShow("DrawBar::CallIndependentDrawTest()");
            pos_colon = 0;
            pos_slash = 0;
            FileName = "";
            FileName = m_ExecutionFileName;
            FileName_temp = FileName;
            // A name with no colon is treated as relative. A drive-qualified path such as one
            // starting with a drive letter and a colon takes the other branch. IndexOf would throw
            // if m_ExecutionFileName were null.
            pos_colon = FileName_temp.IndexOf(":"); //if relative path
            if (pos_colon == -1)
            {
                // A relative name that starts with a backslash is appended directly. Any other,
                // such as "tool.exe" or "sub\\tool.exe", becomes the current path plus "\\" and
                // the name.
                pos_slash = FileName_temp.IndexOf("\\");
                if (pos_slash != 0)
                {
                    FilePath = Module1.GetCurrentPath() + "\\" +FileName;
                }
                else
                {
                    FilePath = Module1.GetCurrentPath() + FileName;
                }
            }
            else//if absolute path
            {
                // Names containing a colon are handed to Module1.AppendCurrentPath as they are,
                // and its result is used as the path.
                FilePath = Module1.AppendCurrentPath(FileName);
            }
            // Starting at 999 means any exit from this method that does not reach the PASS check
            // reports a failure.
            m_Result = 999;
            Booln_FileExist = System.IO.File.Exists(FilePath);
            if (Booln_FileExist == true)
            {
                SetRichText("Start Independent Draw Test ...", true);
                p = new System.Diagnostics.Process();
                // The process is started from the resolved FilePath the existence check used.
                p.StartInfo.FileName = FilePath;
                // The ten settings are joined with single spaces in this fixed order. A value that
                // contains a space would reach the child as two separate arguments.
                p.StartInfo.Arguments = (
                  m_GridBackground + " " +
                  m_EventType + " " +
                  m_LCD_W_mm + " " +
                  m_LCD_H_mm + " " +
                  m_PathHeight + " " +
                  m_PathWidth + " " +
                  m_TimeLimit + " " +
                  m_FailureLimits + " " +
                  m_DrawingPattern + " " +
                  m_PointSize
                    );
                p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                // Output redirection with System.Diagnostics.Process needs UseShellExecute to be
                // false. With it true, Start throws.
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.Start();
                // Reading all output before WaitForExit keeps the child from blocking when it
                // fills the pipe buffer. In the other order, both processes could wait on each
                // other forever.
                Output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // The check is a case-insensitive substring match: output such as "Test passed"
                // gives 100. The child's exit code is never examined.
                if (Output.ToUpper().Contains("PASS"))
                {
                    m_Result = 100;
                }
                else
                {
                    m_Result = 999;
                }
                p.Dispose();
                SetRichText("Independent Draw Test Done.", true);
            }
            else
            {
                // A missing file is logged to the screen and to m_LogContent. It also sets error
                // code 1934 and its message, and m_Result stays at 999.
                SetRichText("File does not exists.", true);
                m_LogContent += "File does not exists." + System.Environment.NewLine;
                m_Result = 999; //For judging Fail.
                m_ErrorCode = 1934;
                m_ErrorMsg = "File Does Not Exists";
            }
        }
    }
}
