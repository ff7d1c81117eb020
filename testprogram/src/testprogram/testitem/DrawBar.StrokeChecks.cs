/*
 * Scores touch strokes drawn around the edge of the touch window, using the per-finger point lists
 * in line_head. Both methods turn the frame width and path width settings into pixel bands along
 * each window edge, and mostly treat the four corner squares where those bands meet as
 * checkpoints. check_cloclwise_one_stage follows every finger's list clockwise from a stage's
 * start corner. It returns how many corners the weakest stroke reached, lowered if any point left
 * the ring-shaped path. CheckFirstPointLastPoint judges one finger's stroke, mostly by where it
 * begins and ends, and for some test types by the corners it passes in order. Both only read
 * shared fields and set no state.
 */
using System.Windows.Forms;

namespace testprogram.testitem
{
    public partial class DrawBar:TestItem
    {
 //boundary 1 为 物理窗口  2 为 最大分辨率
        public unsafe int check_cloclwise_one_stage(coordinate_head* Line_Head, int Stage)//针对固定位置 检测电容通不同
        {
            // Returns -1 when any finger list is empty, when a list starts outside the stage's
            // start corner, or when some finger got no further than its start. Otherwise it
            // returns the lowest corner count, up to 4, over all fingers, cut further to the
            // lowest count held at any off-path point. A Stage outside 0 to 3 matches no case and
            // yields 0.
            coordinate* p, q, w;
            int nonCornerX , nonCornerY , cornerX , cornerY ;
            int  return_value;
            int  cornerStatus, nonCornerStatus;
            int lineIndex;
            // Lowest corner count seen at any off-path point across all fingers. 10 is above every
            // reachable count, so it changes the result only if some point leaves the path.
            int outOfPathStatus = 10;

            cornerY = 0;
            cornerX = 0;
            nonCornerY = 0;
            nonCornerX = 0;
            return_value = 0;
            // Edge margin and corner size in window pixels: the setting times the fixed factor
            // 3.779527559055, scaled by window size over maximum resolution, then truncated.
            // Example: m_FrameWidth 5, m_PathWidth 20, window width 1920 and maximum width 1920
            // give nonCornerX 18 and cornerX 75. The left corner column then spans x 18 to 93 and
            // the right one x 1827 to 1902.
            nonCornerX =(int)( m_FrameWidth * 3.779527559055 * (touchWindowWidth / (double)m_MaxResolutionWidth));
            cornerX = (int)(m_PathWidth * 3.779527559055 * (touchWindowWidth / (double)m_MaxResolutionWidth));
            nonCornerY = (int)(m_FrameWidth * 3.779527559055 * (touchWindowHeight / (double)m_MaxResolutionHeight));
            cornerY = (int)(m_PathWidth * 3.779527559055 * (touchWindowHeight / (double)m_MaxResolutionHeight));
            // Each stage starts the count at the number of corners already behind its start
            // corner, so every stage ends at 4 when the top-left corner is reached again.
            switch (Stage)
            {
                case 0:     //Top Left 转到 Top Right 到  bot right
                    // 10 is a start value above any count, so the first finger sets the minimum.
                    // With m_NbOfFingerTest at 0 the loop never runs and 10 is returned.
                    return_value = 10;
                    // cornerStatus starts again for each line, so no line inherits the stage an
                    // earlier line reached.
                    for (lineIndex = 0; lineIndex < m_NbOfFingerTest; lineIndex++)
                    {
                        cornerStatus = 0;
                        // Fingers are read from the line_head field by index; an empty entry among
                        // the first m_NbOfFingerTest fails the whole check at once.
                        p = line_head[lineIndex];
                        if (p == null) return -1;
                        // The first point must lie inside the top-left corner square, margins
                        // included; one stroke starting elsewhere makes the result -1 for all
                        // fingers.
                        if ((p->x < nonCornerX || p->x > cornerX + nonCornerX) || (p->y < nonCornerY || p->y > cornerY + nonCornerY))
                        {
                            return -1;
                        }
                        while (p->next != null)
                        {
                            // Off-path test, first half: true when x is in neither the left nor
                            // the right corner column, or y is beyond the outer margin at the top
                            // or bottom.
                            if ((((p->x > cornerX + nonCornerX) || (p->x < nonCornerX)) &&
                                 ((p->x < touchWindowWidth - (nonCornerX + cornerX)) || (p->x > touchWindowWidth - nonCornerX)))
                                || ((p->y > touchWindowHeight - nonCornerY) || (p->y < nonCornerY)))
                            {
                                // Second half: true when y is in neither the top nor the bottom
                                // corner row, or x is beyond the left or right margin. Both halves
                                // hold for points in the open middle of the window or outside the
                                // margins, so a stroke running along an edge band is not flagged.
                                // Example with the numbers above and height 1080: a point at (960,
                                // 540) is off path, one at (960, 50) is not.
                                if (((p->y > nonCornerY + cornerY) || (p->y < nonCornerY)) &&
                                    ((p->y < touchWindowHeight - (nonCornerY + cornerY)) || (p->y > touchWindowHeight - nonCornerY)) ||
                                    ((p->x > touchWindowWidth - nonCornerX) || (p->x < nonCornerX)))
                                {
                                    // The count at the moment of straying is kept, so a stroke
                                    // that strayed after two corners caps the result at 2 even if
                                    // it later completes the lap.
                                    nonCornerStatus = cornerStatus;
                                    if (nonCornerStatus < outOfPathStatus)
                                    {
                                        outOfPathStatus = nonCornerStatus;
                                    }
                                }
                            }
                            // Corners count only in clockwise order: each test needs the count set
                            // by the one above it, so reaching a corner out of turn does nothing.
                            // While the squares are apart, one point moves the count at most one
                            // step.
                            if (cornerStatus == 0 && p->x >= touchWindowWidth - (nonCornerX + cornerX) && p->x <= touchWindowWidth - nonCornerX &&
                                    p->y >= nonCornerY && p->y <= cornerY + nonCornerY)
                            {
                                cornerStatus = 1;
                            }
                            if (cornerStatus == 1 && p->x >= touchWindowWidth - (nonCornerX + cornerX) && p->x <= touchWindowWidth - nonCornerX &&
                                    p->y >= touchWindowHeight - (nonCornerY + cornerY) && p->y <= touchWindowHeight - nonCornerY)
                            {
                                cornerStatus = 2;
                            }
                            if (cornerStatus == 2 && p->x >= nonCornerX && p->x <= cornerX + nonCornerX &&
                                    p->y >= touchWindowHeight - (nonCornerY + cornerY) && p->y <= touchWindowHeight - nonCornerY)
                            {
                                cornerStatus = 3;
                            }
                            if (cornerStatus == 3 && p->x >= nonCornerX && p->x <= cornerX + nonCornerX &&
                                    p->y >= nonCornerY && p->y <= cornerY + nonCornerY)  //左上端定义完成值为 4
                            {
                                cornerStatus = 4;
                            }
                            p = p->next;
                        }

                        // The weakest finger decides the result.
                        if (cornerStatus <= return_value)
                        {
                            return_value = cornerStatus;
                        }
                    }
                    // A minimum of 0 means some finger never reached the top-right corner. This
                    // maps to -1 before the off-path cap below, so that cap can still return 0.
                    if (return_value == 0) return_value = -1;
                    break;
                case 1://Top right 到bot right 到bot left
                    q = null;
                    return_value = 10;

                    for (lineIndex = 0; lineIndex < m_NbOfFingerTest; lineIndex++)
                    { 
                        // Starts at 1 because this stage begins at the top-right corner, which
                        // counts as already reached.
                        cornerStatus = 1;
                        q = line_head[lineIndex];
                        if (q == null) return -1;
                        // The first point must lie inside the top-right square.
                        if ((q->x < touchWindowWidth - (nonCornerX + cornerX) || q->x > touchWindowWidth - nonCornerX) || (q->y < nonCornerY || q->y > cornerY + nonCornerY))
                        {
                            return -1;
                        }
                        while (q->next != null)
                        {
                            if ((((q->x > cornerX + nonCornerX) || (q->x < nonCornerX)) &&
                                 ((q->x < touchWindowWidth - (nonCornerX + cornerX)) || (q->x > touchWindowWidth - nonCornerX)))
                                || ((q->y > touchWindowHeight - nonCornerY) || (q->y < nonCornerY)))
                            {
                                if (((q->y > nonCornerY + cornerY) || (q->y < nonCornerY)) &&
                                    ((q->y < touchWindowHeight - (nonCornerY + cornerY)) || (q->y > touchWindowHeight - nonCornerY)) ||
                                    ((q->x > touchWindowWidth - nonCornerX) || (q->x < nonCornerX)))
                                {
                                    nonCornerStatus = cornerStatus;
                                    if (nonCornerStatus < outOfPathStatus)
                                    {
                                        outOfPathStatus = nonCornerStatus;
                                    }
                                }
                            }
                            // From here the same clockwise order applies: bottom-right, then
                            // bottom-left, then top-left for 4.
                            if (cornerStatus == 1 && q->x >= touchWindowWidth - (nonCornerX + cornerX) && q->x <= touchWindowWidth - nonCornerX &&
                                    q->y >= touchWindowHeight - (nonCornerY + cornerY) && q->y <= touchWindowHeight - nonCornerY)
                            {
                                cornerStatus = 2;
                            }
                            if (cornerStatus == 2 && q->x >= nonCornerX && q->x <= cornerX + nonCornerX &&
                                    q->y >= touchWindowHeight - (nonCornerY + cornerY) && q->y <= touchWindowHeight - nonCornerY)
                            {
                                cornerStatus = 3;
                            }
                            if (cornerStatus == 3 && q->x >= nonCornerX && q->x <= cornerX + nonCornerX &&
                                    q->y >= nonCornerY && q->y <= cornerY + nonCornerY)  //左上端定义完成值为 4
                            {
                                cornerStatus = 4;
                            }

                            q = q->next;
                        }

                        if (cornerStatus <= return_value)
                        {
                            return_value = cornerStatus;
                        }
                    }
                    // A finger that never left its start corner leaves the minimum at 1, which
                    // maps to -1.
                    if(return_value == 1 )return_value = -1;
                    break;
                case 2:  //Bot right  => bot left => Top left
                    w = null;
                    return_value = 10;

                    for (lineIndex = 0; lineIndex < m_NbOfFingerTest; lineIndex++)
                    {
                        // Starts at 2 at the bottom-right corner; only bottom-left and top-left
                        // remain to reach.
                        cornerStatus = 2;
                        w = line_head[lineIndex];
                        if (w == null) return -1;
                        // The first point must lie inside the bottom-right square.
                        if ((w->x < touchWindowWidth - (nonCornerX + cornerX) || w->x > touchWindowWidth - nonCornerX) || (w->y < touchWindowHeight - (nonCornerY + cornerY) || w->y > touchWindowHeight - nonCornerY))
                        {
                            return -1;
                        }
                        while (w->next != null)
                        {
                            if ((((w->x > cornerX + nonCornerX) || (w->x < nonCornerX)) &&
                                 ((w->x < touchWindowWidth - (nonCornerX + cornerX)) || (w->x > touchWindowWidth - nonCornerX)))
                                || ((w->y > touchWindowHeight - nonCornerY) || (w->y < nonCornerY)))
                            {
                                if (((w->y > nonCornerY + cornerY) || (w->y < nonCornerY)) &&
                                    ((w->y < touchWindowHeight - (nonCornerY + cornerY)) || (w->y > touchWindowHeight - nonCornerY)) ||
                                    ((w->x > touchWindowWidth - nonCornerX) || (w->x < nonCornerX)))
                                {
                                    nonCornerStatus = cornerStatus;
                                    if (nonCornerStatus < outOfPathStatus)
                                    {
                                        outOfPathStatus = nonCornerStatus;
                                    }
                                }
                            }

                            if (cornerStatus == 2 && w->x >= nonCornerX && w->x <= cornerX + nonCornerX &&
                                    w->y >= touchWindowHeight - (nonCornerY + cornerY) && w->y <= touchWindowHeight - nonCornerY)
                            {
                                cornerStatus = 3;
                            }
                            if (cornerStatus == 3 && w->x >= nonCornerX && w->x <= cornerX + nonCornerX &&
                                    w->y >= nonCornerY && w->y <= cornerY + nonCornerY)  //左上端定义完成值为 4
                            {
                                cornerStatus = 4;
                            }
                            w = w->next;
                        }

                        if (cornerStatus <= return_value)
                        {
                            return_value = cornerStatus;
                        }
                    }
                    // Staying at 2 means some finger never reached the bottom-left corner, mapped
                    // to -1.
                    if(return_value == 2) return_value = -1;
                    break;
                case 3:  //Bot left ==> top left =>top right 
                    p = null;
                    return_value = 10;

                    for (lineIndex = 0; lineIndex < m_NbOfFingerTest; lineIndex++)
                    {
                        // Starts at 3 at the bottom-left corner. Top-left is the only step left,
                        // so the result here is -1 or 4 before the off-path cap.
                        cornerStatus = 3;
                        p = line_head[lineIndex];
                        if (p == null) return -1;
                        // The first point must lie inside the bottom-left square.
                        if ((p->x < nonCornerX || p->x > cornerX + nonCornerX) || (p->y < touchWindowHeight - (nonCornerY + cornerY) || p->y > touchWindowHeight - nonCornerY))
                        {
                            return -1;
                        }
                        while (p->next != null)
                        {
                            if ((((p->x > cornerX + nonCornerX) || (p->x < nonCornerX)) &&
                                 ((p->x < touchWindowWidth - (nonCornerX + cornerX)) || (p->x > touchWindowWidth - nonCornerX)))
                                || ((p->y > touchWindowHeight - nonCornerY) || (p->y < nonCornerY)))
                            {
                                if (((p->y > nonCornerY + cornerY) || (p->y < nonCornerY)) &&
                                    ((p->y < touchWindowHeight - (nonCornerY + cornerY)) || (p->y > touchWindowHeight - nonCornerY)) ||
                                    ((p->x > touchWindowWidth - nonCornerX) || (p->x < nonCornerX)))
                                {
                                    nonCornerStatus = cornerStatus;
                                    if (nonCornerStatus < outOfPathStatus)
                                    {
                                        outOfPathStatus = nonCornerStatus;
                                    }
                                }
                            }

                            // Reaching the top-left square completes the lap.
                            if (cornerStatus == 3 && p->x >= nonCornerX && p->x <= cornerX + nonCornerX &&
                                    p->y >= nonCornerY && p->y <= cornerY + nonCornerY)  //左上端定义完成值为 4
                            {
                                cornerStatus = 4;
                            }
                            p = p->next;
                        }

                        if (cornerStatus <= return_value)
                        {
                            return_value = cornerStatus;
                        }
                    }
                    // Any finger short of the top-left corner maps the whole result to -1.
                    if (return_value == 3) return_value = -1;
                    break;

            }
            // The final result is the lower of the corner minimum and the off-path count. Example:
            // two fingers reach 4, but one strayed while at 2, so 2 is returned. If no point
            // strayed, outOfPathStatus stays 10 and the 4 stands. A -1 always stays, since
            // off-path counts are at least 0.
            if (outOfPathStatus < return_value)  //看左右是否会出界
            {
                return_value = outOfPathStatus;
            }
            return return_value;
        }
        /// <summary>
        /// Judges the stroke of finger LineIndex. SubType picks how bands are scaled, and TestType
        /// picks the check: start and end squares, a full corner lap, or an edge-to-edge crossing.
        /// Stage picks the corner pair. An empty finger list returns false, as does any SubType,
        /// TestType or Stage combination not handled below.
        /// </summary>
        public unsafe bool CheckFirstPointLastPoint(int SubType, int TestType, int LineIndex, int Stage)
        {
            ///首尾在不同的位置分别评判---主要看搓的动作是否正确
            int cornerY,cornerX;
            bool return_value;
            int TopRight_X, TopRight_Y, BotLeft_X, BotLeft_Y;
            int  nonCornerX, nonCornerY;
            bool first, second, third, forth;
            bool Head_Status;
            TopRight_X = 0; TopRight_Y = 0; BotLeft_X = 0; BotLeft_Y = 0;
            cornerX = 0; cornerY = 0; nonCornerX = 0; nonCornerY = 0;
            return_value = false;
            first = true;
            // SubType 1 scales by window size over the physical size read through m_physicalWidth
            // and m_physicalHeight, without the fixed factor. Both pointers are dereferenced, so
            // they must point at valid sizes. Example: m_PathWidth 20, window width 1920 and
            // physical width 480 give cornerX 80.
            if (SubType == 1)//用厂测分辨率坐标来描
            {
                cornerX = (int)(this.m_PathWidth * (touchWindowWidth / (double)(*m_physicalWidth)));
                cornerY = (int)(this.m_PathWidth * (touchWindowHeight / (double)(*m_physicalHeight)));
                nonCornerX = (int)(this.m_FrameWidth * (touchWindowWidth / (double)(*m_physicalWidth)));
                nonCornerY = (int)(this.m_FrameWidth * (touchWindowHeight / (double)(*m_physicalHeight)));
            }
            else if (SubType == 2)//用客户分辨率测
            {
                // SubType 2 uses the same scaling as check_cloclwise_one_stage, so both methods
                // place the bands alike for equal settings.
                cornerX = (int)(this.m_PathWidth * 3.779527559055 * (touchWindowWidth / (double)m_MaxResolutionWidth));
                cornerY = (int)(this.m_PathWidth * 3.779527559055 * (touchWindowHeight / (double)m_MaxResolutionHeight));
                nonCornerX = (int)(this.m_FrameWidth * 3.779527559055 * (touchWindowWidth / (double)m_MaxResolutionWidth));
                nonCornerY = (int)(this.m_FrameWidth * 3.779527559055 * (touchWindowHeight / (double)m_MaxResolutionHeight));
            }
 
            // For any other SubType all widths stay 0 and neither branch runs, giving false.
            if (SubType == 1)//物理位置
            {
                coordinate* finger_Start, p;
                finger_Start = line_head[LineIndex];
                // An empty list fails without reading any point.
                if (finger_Start == null)
                {
                    return_value = false;
                }
                else
                {
                    // Only the first and last points of the list are kept here. BotLeft_X and
                    // BotLeft_Y take the first point, and TopRight_X and TopRight_Y take the last,
                    // whatever the stage.
                    p = line_head[LineIndex];
                    BotLeft_X = p->x;
                    BotLeft_Y = p->y;
                    while (p->next != null)
                    {
                        p = p->next;
                    }
                    TopRight_X = p->x;
                    TopRight_Y = p->y;

                    // TestType 0 checks only the two ends: the first point must lie in the stage's
                    // start square and the last in its end square. The path between is not looked
                    // at.
                    if (TestType == 0)//首尾点检测
                    {
                        switch (Stage)
                        {
                            case 0:
                                // Stage 0: top-left to top-right.
                                if (BotLeft_X >= nonCornerX && BotLeft_X <= nonCornerX + cornerX && BotLeft_Y >= nonCornerY && BotLeft_Y <= nonCornerY + cornerY
                                  && TopRight_X >= touchWindowWidth - (nonCornerX + cornerX) && TopRight_X <= touchWindowWidth - nonCornerX && TopRight_Y >= nonCornerY && TopRight_Y <= nonCornerY + cornerY)
                                    return_value = true;
                                else
                                    return_value = false;
                                break;
                            case 1:  //Top right ==> bot right
                                if (BotLeft_X >= touchWindowWidth - (nonCornerX + cornerX) && BotLeft_X <= touchWindowWidth - nonCornerX && BotLeft_Y >= nonCornerY && BotLeft_Y <= nonCornerY + cornerY
                                    && TopRight_X >= touchWindowWidth - (nonCornerX + cornerX) && TopRight_X <= touchWindowWidth - nonCornerX && TopRight_Y >= touchWindowHeight - (nonCornerY + cornerY) && TopRight_Y <= touchWindowHeight - nonCornerY)
                                    return_value = true;
                                else
                                    return_value = false;
                                break;
                            case 2://top left == >  bot left                                         
                                if (BotLeft_X >= nonCornerX && BotLeft_X <= nonCornerX + cornerX && BotLeft_Y >= nonCornerY && BotLeft_Y <= nonCornerY + cornerY
                                   && TopRight_X >= nonCornerX && TopRight_X <= nonCornerX + cornerX && TopRight_Y >= touchWindowHeight - (nonCornerY + cornerY) && TopRight_Y <= touchWindowHeight - nonCornerY)
                                    return_value = true;
                                else
                                    return_value = false;
                                break;
                            case 3://bot left ==>bot right
                                if (BotLeft_X >= nonCornerX && BotLeft_X <= nonCornerX + cornerX && BotLeft_Y >= touchWindowHeight - (nonCornerY + cornerY) && BotLeft_Y <= touchWindowHeight - nonCornerY
                                   && TopRight_X >= touchWindowWidth - (nonCornerX + cornerX) && TopRight_X <= touchWindowWidth - nonCornerX && TopRight_Y >= touchWindowHeight - (nonCornerY + cornerY) && TopRight_Y <= touchWindowHeight - nonCornerY)
                                    return_value = true;
                                else
                                    return_value = false;
                                break;
                        }
                    }
                    else if (TestType == 2)////角度检测 
                    {
                        // TestType 2 needs a full clockwise lap: start at top-left, then
                        // top-right, bottom-right and bottom-left in that order, and finish back
                        // at top-left. Each flag records one step.
                        Head_Status = false;
                        first = false; second = false; third = false; forth = false;

                        p = line_head[LineIndex];
                        // Head_Status is true only when the first point is in the top-left square;
                        // without it no later flag can be set.
                        if (BotLeft_X >= nonCornerX && BotLeft_X <= (nonCornerX + cornerX) && BotLeft_Y >= nonCornerY && BotLeft_Y <= (nonCornerY + cornerY)) //boundary 1
                        {
                            Head_Status = true;
                        }
                        
                        // Unlike the end lookup above, this walk visits the last node too. Each
                        // step needs the flag before it, so corners reached out of order are
                        // ignored.
                        while (p != null)
                        {
                            if (first != true && Head_Status == true && p->x >= (touchWindowWidth - (nonCornerX + cornerX)) && p->x <= (touchWindowWidth - nonCornerX) && p->y >= nonCornerY && p->y <= (nonCornerY + cornerY))
                            {
                                if (Head_Status == false)
                                {
                                    return false;
                                }
                                else
                                {
                                    first = true;
                                }
                            }
                            if (second != true && first == true && p->x >= (touchWindowWidth - (nonCornerX + cornerX)) && p->x <= (touchWindowWidth - nonCornerX) && p->y >= touchWindowHeight - (nonCornerY + cornerY) && p->y <= (touchWindowHeight - nonCornerY))
                            {
                                if (first == false)
                                {
                                    return false;
                                }
                                else
                                {
                                    second = true;
                                }
                            }
                            // Reaching bottom-left sets third and stops the walk; the return to
                            // top-left is judged only from the last point below.
                            if (third != true && second == true && p->x >= (nonCornerX) && p->x <= (nonCornerX + cornerX) && p->y >= (touchWindowHeight - (nonCornerY + cornerY)) && p->y <= (touchWindowHeight - nonCornerY))
                            {
                                if (second == false)
                                {
                                    return false;
                                }
                                else
                                {
                                    third = true;
                                    break;
                                }
                            }
                            p = p->next;
                        }

                        // The last point must be back in the top-left square, and only after
                        // bottom-left was reached. A last point there with third unset returns
                        // false at once.
                        if (TopRight_X >= nonCornerX && TopRight_X <= (nonCornerX + cornerX) && TopRight_Y >= nonCornerY && TopRight_Y <= (nonCornerY + cornerY))
                        {
                            if (third == false)
                            {
                                return false;
                            }
                            else
                            {
                                forth = true;
                            }
                        }
           
                       
                        // All five flags must hold; a last point outside the top-left square
                        // leaves forth false and gives false.
                        if (Head_Status == true && first == true && second == true && third == true && forth == true)
                        {
                            return_value = true;
                        }
                        else
                        {
                            return_value = false;
                        }
                    }
                }

            }
            else if (SubType == 2)//客户分辨率位置
            {
                coordinate* finger_Start, p;
                int startX, startY, endX, endY;
                finger_Start = line_head[LineIndex];
                // An empty list fails without reading any point.
                if (finger_Start == null)
                {
                    return_value = false;
                }
                else
                {
                    // As above, startX and startY take the first point and endX and endY the last.
                    p = line_head[LineIndex];
                    startX = p->x;
                    startY = p->y;
                    while (p->next != null)
                    {
                        p = p->next;
                    }
                    endX = p->x;
                    endY = p->y;

                    // TestType 0 and 1 are judged the same way here, by start and end squares
                    // only. Stages 0 to 3 follow the edges, and stages 4 and 5 cross the window
                    // diagonally. Any other Stage gives false.
                    if (TestType == 0 || TestType == 1)  //直线
                    {
                        switch (Stage)
                        {
                            case 0:
                                // Stage 0: top-left to top-right.
                                if (startX <= (nonCornerX + cornerX) && startX >= nonCornerX && startY <= (cornerY + nonCornerY) && startY >= nonCornerY &&
                                    endX >= (touchWindowWidth - (nonCornerX + cornerX)) && endX <= (touchWindowWidth - nonCornerX) && endY <= (cornerY + nonCornerY) && endY >= nonCornerY)
                                {
                                    return_value = true;
                                }
                                else
                                {
                                    return_value = false;
                                }
                                break;
                            case 1:// Top right ==> bot right
                                if (startX >= touchWindowWidth - (nonCornerX + cornerX) && startX <= (touchWindowWidth - nonCornerX) && startY >= (nonCornerY) && startY <= (cornerY + nonCornerY) &&
                                    endX >= (touchWindowWidth - (nonCornerX + cornerX)) && endX <= (touchWindowWidth - nonCornerX) && endY >= (touchWindowHeight - (cornerY + nonCornerY)) && endY <= (touchWindowHeight - nonCornerY))
                                {
                                    return_value = true;
                                }
                                else
                                {
                                    return_value = false;
                                }
                                break;
                            case 2://top left ==> bot left
                                if (startX <= (nonCornerX + cornerX) && startX >= nonCornerX && startY <= (cornerY + nonCornerY) && startY >= nonCornerY &&
                                    endX <= (nonCornerX + cornerX) && endX >= nonCornerX && endY >= (touchWindowHeight - (cornerY + nonCornerY)) && endY <= (touchWindowHeight - nonCornerY))
                                {
                                    return_value = true;
                                }
                                else
                                {
                                    return_value = false;
                                }
                                break;
                            case 3:// bot_left => bot right
                                if (startX <= (nonCornerX + cornerX) && startX >= nonCornerX && startY >= (touchWindowHeight - (cornerY + nonCornerY)) && startY <= touchWindowHeight - nonCornerY &&
                                    endX >= (touchWindowWidth - (nonCornerX + cornerX)) && endX <= (touchWindowWidth - nonCornerX) && endY >= (touchWindowHeight - (cornerY + nonCornerY)) && endY <= (touchWindowHeight - nonCornerY))
                                {
                                    return_value = true;
                                }
                                else
                                {
                                    return_value = false;
                                }
                                break;
                            case 4: //Top left => bot right
                                if (startX <= (nonCornerX + cornerX) && startX >= nonCornerX && startY <= (cornerY + nonCornerY) && startY >= nonCornerY &&
                                    endX >= (touchWindowWidth - (nonCornerX + cornerX)) && endX <= (touchWindowWidth - nonCornerX) && endY >= (touchWindowHeight - (cornerY + nonCornerY)) && endY <= (touchWindowHeight - nonCornerY))
                                {
                                    return_value = true;
                                }
                                else
                                {
                                    return_value = false;
                                }
                                break;
                            case 5:// Top right => botleft
                                if (startX >= touchWindowWidth - (cornerX + nonCornerX) && startX <= (touchWindowWidth - nonCornerX) && startY <= (cornerY + nonCornerY) && startY >= nonCornerY &&
                                    endX <= (nonCornerX + cornerX) && endX >= nonCornerX && endY >= (touchWindowHeight - (cornerY + nonCornerY)) && endY <= (touchWindowHeight - nonCornerY))
                                {
                                    return_value = true;
                                }
                                else
                                {
                                    return_value = false;
                                }
                                break;
                        }
                    }
                    else if(TestType == 2)////角度检测
                    {
                       // TestType 2 here uses only the frame margin, measured from the window's
                       // own edges at 0 and at the full width or height, not the corner squares. A
                       // start inside the top-left corner square but past the margin therefore
                       // fails. Stage 0 runs top-left to bottom-right and stage 1 top-right to
                       // bottom-left; other stages give false.
                       int cornerStatus = Stage;
                       switch(cornerStatus)
                       {
                            case 0:
                                 // Example with nonCornerX and nonCornerY 18 on a 1920 by 1080
                                 // window: the start must lie within x 0 to 18 and y 0 to 18, and
                                 // the end within x 1902 to 1920 and y 1062 to 1080.
                                 if (startX <= nonCornerX && startX >= 0 && startY <= nonCornerY && startY >= 0 && 
                                   endX >= (touchWindowWidth - nonCornerX) && endX <= touchWindowWidth && endY <= touchWindowHeight && endY >= (touchWindowHeight - nonCornerY))
                                    {
                                        return_value = true;
                                    }
                                    else
                                    {
                                        return_value = false;
                                    }
                                break;
                            case 1:
                                 // Mirror of stage 0: the start is in the top-right margin corner
                                 // and the end in the bottom-left one.
                                 if (startX >= (touchWindowWidth - nonCornerX) && startX <= touchWindowWidth && startY >= 0 && startY <= nonCornerY &&
                                   endX >= 0 && endX <= nonCornerX && endY >= (touchWindowHeight - nonCornerY) && endY <= touchWindowHeight)
                                {
                                     return_value = true;
                                }
                                else
                                 {
                                     return_value = false;
                                 }
                                break;

                       }
                    
                    }
                }
                
            }
            // return_value is false unless a matching branch set it true, so unmatched SubType,
            // TestType or Stage values all report failure.
            return return_value;
        }
    }
}
