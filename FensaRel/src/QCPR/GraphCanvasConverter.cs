/*
 * Draws a list of DepthItem samples as coloured polylines on a new Canvas for a multi-binding.
 * Band limits, the zero line and the top edge are first mapped from the lowest..highest value
 * range onto the canvas Y axis. The sample Y values are then compared against those pixel
 * positions. The trace is cut into separate polylines wherever the colour must change, or where a
 * large horizontal gap starts a new round. With sixteenHandsOff set, each stroke is split at its
 * turning points and coloured from hold and correct hand-position state; otherwise segments are
 * split where they cross a band limit. Any exception returns an empty Canvas.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Controls;

namespace FensaRel.QCPR
{
    public class GraphCanvasConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // The binding must supply values in exactly this order and with these types. A
                // wrong cast or a short array throws and ends in the catch below.
                List<DepthItem> content = (List<DepthItem>)values[0];
                double actualWidth = (double)values[1];
                double actualHeight = (double)values[2];
                double targetWidth = (double)values[3];
                double lowest = (double)values[4];
                double highest = (double)values[5];
                double targetHeight = (double)values[6];
                double hubHigh = (double)values[7];
                double hubLow = (double)values[8];
                bool sixteenHandsOff = (bool)values[9];
                bool showHandsOff = (bool)values[10];
                double handsOffLevel = (double)values[11];

                // Maps a value onto the inverted canvas axis, with lowest at targetHeight and
                // highest at 0. Example: targetHeight 200, lowest 0, highest 100 and hubHigh 60
                // give 200 - 120 = 80.
                hubHigh = targetHeight - (targetHeight * (hubHigh - lowest) / (highest - lowest));
                hubLow = targetHeight - (targetHeight * (hubLow - lowest) / (highest - lowest));

                double zeroLine = targetHeight - (targetHeight * (0 - lowest) / (highest - lowest));
                // high works out to 0, the top edge, whenever highest differs from lowest.
                double high = targetHeight - (targetHeight * (highest - lowest) / (highest - lowest));

                handsOffLevel = targetHeight - (targetHeight * (handsOffLevel - lowest) / (highest - lowest));

                Canvas canvas = new Canvas();

                // out1 and out2 keep the outside and outMin flags of the previous sample. They
                // pick the colour of the segment being closed.
                bool out1 = false;
                bool out2 = false;
                Polyline beforeLine = new Polyline();
                beforeLine.Points = new PointCollection();
                beforeLine.StrokeThickness = 2;
                Polyline afterLine = new Polyline();
                afterLine.Points = new PointCollection();
                afterLine.StrokeThickness = 2;

                // beforeCompressions is used when outside is false, outBeforeCompressions when
                // only outside is set, and outAfterCompressions when outMin is also set. Every
                // flush in sixteenHandsOff mode recolours with the first two only.
                SolidColorBrush outBeforeCompressions = new SolidColorBrush();
                outBeforeCompressions.Color = (Color)ColorConverter.ConvertFromString("#FFFF20");

                SolidColorBrush beforeCompressions = new SolidColorBrush();
                beforeCompressions.Color = (Color)ColorConverter.ConvertFromString("#38B64B");

                SolidColorBrush outAfterCompressions = new SolidColorBrush();
                outAfterCompressions.Color = (Color)ColorConverter.ConvertFromString("#ff4400");

                // In sixteenHandsOff mode, points grow afterLine while before is true and
                // beforeLine after a sample's Y drops below the previous one. hold and correct
                // carry hand-position state from stroke to stroke.
                bool before = true;
                bool hold = false;
                bool correct = false;

                for (int i = 0; i < content.Count; i++)
                {
                    Point currentpoint = new Point(content[i].X, content[i].Y);

                    // Both flags use the unclamped Y, so the clamping below moves only the drawn
                    // point, not the colour decision.
                    bool outside = currentpoint.Y > hubHigh || currentpoint.Y < hubLow;
                    bool outMin = currentpoint.Y >= zeroLine || currentpoint.Y <= high;

                    // Outside sixteenHandsOff mode, points are kept one pixel inside the zero line
                    // and the top edge; with zeroLine 200, a Y of 230 is drawn at 199.
                    if (!sixteenHandsOff && currentpoint.Y >= zeroLine)
                    {
                        currentpoint.Y = zeroLine - 1;
                    }

                    if (!sixteenHandsOff && currentpoint.Y <= high)
                    {
                        currentpoint.Y = high + 1;
                    }

                    // An X jump larger than targetWidth / 18 (50 for a width of 900) closes the
                    // current lines and starts new ones. out1 and out2 are not updated on this
                    // path, so the next sample is compared with the flags from before the jump.
                    if (i > 0 && Math.Abs(content[i].X - content[i - 1].X) > (targetWidth / 18))
                    {
                        // Next ems-round of compressions has been drawn
                        if (sixteenHandsOff)
                        {
                            if (content[i-1].correctHandPos)
                                correct = true;
                            // Both lines end with beforeCompressions only if hold is set and a
                            // correct hand position was recorded, which includes the last sample
                            // before the jump.
                            afterLine.Stroke = beforeLine.Stroke = hold && correct ? beforeCompressions : outBeforeCompressions;
                        }
                        else
                        {
                            afterLine.Stroke = out1 ? (out2 ? outAfterCompressions : outBeforeCompressions) : beforeCompressions;
                        }

                        // A polyline with fewer than two points would draw nothing, so it is
                        // dropped.
                        if (afterLine.Points.Count > 1)
                        {
                            canvas.Children.Add(afterLine);
                        }
                        if (beforeLine.Points.Count > 1)
                        {
                            canvas.Children.Add(beforeLine);
                        }

                        before = true;

                        afterLine = new Polyline();
                        afterLine.Points = new PointCollection();

                        // The new round starts at the current point, coloured from that point's
                        // own flags. beforeLine starts empty with the same stroke.
                        afterLine.Points.Add(currentpoint);
                        afterLine.StrokeThickness = 2;
                        afterLine.Stroke = outside ? (outMin ? outAfterCompressions : outBeforeCompressions) : beforeCompressions;

                        beforeLine = new Polyline();
                        beforeLine.Points = new PointCollection();
                        beforeLine.StrokeThickness = 2;

                        beforeLine.Stroke = afterLine.Stroke;
                    }
                    else
                    {
                        if (sixteenHandsOff)
                        {
                            bool change = false;
                            // Y falling below the previous sample marks a turn. The previous point
                            // seeds beforeLine, and hold records whether that sample had outside
                            // unset.
                            if (before && i > 0 && currentpoint.Y < content[i-1].Y)
                            {
                                before = false;
                                beforeLine.Points.Add(new Point(content[i - 1].X, content[i - 1].Y));
                                hold = !out1;
                            }
                            else if (!before && i > 0 && currentpoint.Y > content[i - 1].Y)
                            {
                                // Y rising again ends the stroke. hold survives only if the
                                // turning sample's Y does not exceed handsOffLevel and correct was
                                // set, either here or at an earlier round boundary. correct is
                                // then cleared for the next stroke.
                                if (content[i - 1].correctHandPos)
                                    correct = true;
                                before = true;
                                if (content[i - 1].Y > handsOffLevel || !correct)
                                    hold = false;
                                correct = false;
                                afterLine.Stroke = beforeLine.Stroke = hold ? beforeCompressions : outBeforeCompressions;
                                change = true;
                            }
                            else
                            {
                                if (before)
                                    afterLine.Points.Add(currentpoint);
                                else
                                    beforeLine.Points.Add(currentpoint);
                            }

                            // Both finished lines are flushed, and the new afterLine runs from the
                            // turning sample to the current one so the trace stays continuous.
                            if (change)
                            {
                                if (afterLine.Points.Count > 1)
                                {
                                    canvas.Children.Add(afterLine);
                                }
                                if (beforeLine.Points.Count > 1)
                                {
                                    canvas.Children.Add(beforeLine);
                                }
                                afterLine = new Polyline();
                                afterLine.Points = new PointCollection();

                                afterLine.Points.Add(new Point(content[i - 1].X, content[i - 1].Y));
                                afterLine.Points.Add(currentpoint);
                                afterLine.StrokeThickness = 2;
                                afterLine.Stroke = hold ? beforeCompressions : outBeforeCompressions;

                                beforeLine = new Polyline();
                                beforeLine.Points = new PointCollection();
                                beforeLine.StrokeThickness = 2;

                                beforeLine.Stroke = hold ? beforeCompressions : outBeforeCompressions;
                            }
                        }

                        // We're crossing an yellow line
                        else if (out1 != outside || out2 != outMin)
                        {
                            // The first sample has no previous point to form a segment with, so it
                            // is only appended.
                            if (i > 0)
                            {
                                Point intersection = currentpoint;
                                // tempLow is the horizontal limit being crossed. It defaults to
                                // hubHigh. When outMin changed, it becomes zeroLine, or the top
                                // edge if the segment straddles high + 1. Otherwise it becomes
                                // hubLow when the segment straddles hubLow.
                                double tempLow = hubHigh;
                                if (out2 != outMin)
                                {
                                    tempLow = zeroLine;
                                    if (currentpoint.Y <= (high + 1) && content[i - 1].Y >= (high + 1) ||
                                        currentpoint.Y >= (high + 1) && content[i - 1].Y <= (high + 1))
                                    {
                                        tempLow = high;
                                    }
                                }
                                else
                                {
                                    // Block to be able to end a compression through 16 c/m hand region
                                    if ((currentpoint.Y <= hubLow && content[i - 1].Y >= hubLow) ||
                                        (currentpoint.Y >= hubLow && content[i - 1].Y <= hubLow))
                                    { tempLow = hubLow; }
                                }

                                // Intersects the raw segment with Y = tempLow through y = alpha *
                                // x + beta, clamped to the segment's X range. Example: previous
                                // (10,100), current (20,60) and tempLow 80 give alpha -4, beta 140
                                // and X 15. A vertical segment crosses at its own X, and alpha
                                // stays 1.0 so it is still split.
                                double alpha = 1.0;
                                if (content[i].X != content[i - 1].X)
                                {
                                    alpha = (content[i].Y - content[i - 1].Y) / (content[i].X - content[i - 1].X);
                                    if (alpha != 0)
                                    {
                                        double beta = content[i].Y - alpha * content[i].X;
                                        double X = (tempLow - beta) / alpha;
                                        if (X < content[i - 1].X) { X = content[i - 1].X; }
                                        if (X > content[i].X) { X = content[i].X; }
                                        intersection = new Point(X, tempLow);
                                    }
                                }
                                else
                                {
                                    intersection = new Point(content[i].X, tempLow);
                                }

                                // A horizontal segment (alpha 0) has no single crossing, so it is
                                // appended without splitting.
                                if (alpha != 0)
                                {
                                    // The old line ends at the crossing in the previous sample's
                                    // colour, and a new one runs from the crossing to the current
                                    // point in the current colour.
                                    afterLine.Points.Add(intersection);
                                    afterLine.Stroke = out1 ? (out2 ? outAfterCompressions : outBeforeCompressions) : beforeCompressions;

                                    if (afterLine.Points.Count > 1)
                                    {
                                        canvas.Children.Add(afterLine);
                                    }
                                    afterLine = new Polyline();
                                    afterLine.Points = new PointCollection();

                                    afterLine.Points.Add(intersection);
                                    afterLine.Points.Add(currentpoint);
                                    afterLine.StrokeThickness = 2;
                                    afterLine.Stroke = outside ? (outMin ? outAfterCompressions : outBeforeCompressions) : beforeCompressions;
                                }
                                else
                                {
                                    afterLine.Points.Add(currentpoint);
                                }
                            }
                            else
                            {
                                afterLine.Points.Add(currentpoint);
                            }
                        }
                        else
                        {
                            // We're inside an yellow line, because the crossing test was not true
                            afterLine.Points.Add(currentpoint);
                        }

                        // These become the previous-sample flags for the next crossing test and
                        // colour choice.
                        out1 = outside;
                        out2 = outMin;
                    }
                }

                // The last open lines get the same colour rules as a round boundary, with
                // correctHandPos read from the final sample.
                if (sixteenHandsOff)
                {
                    if (content != null && content.Count > 0 && content[content.Count - 1].correctHandPos)
                        correct = true;
                    afterLine.Stroke = beforeLine.Stroke = hold && correct ? beforeCompressions : outBeforeCompressions;
                }
                else
                {
                    afterLine.Stroke = out1 ? (out2 ? outAfterCompressions : outBeforeCompressions) : beforeCompressions;
                }

                if (afterLine.Points.Count > 1)
                {
                    canvas.Children.Add(afterLine);
                }
                if (beforeLine.Points.Count > 1)
                {
                    canvas.Children.Add(beforeLine);
                }


                return canvas;
            }
            catch (Exception)
            {
                // A mistyped, missing or null binding value ends here and shows as an empty canvas
                // instead of failing the binding.
                return new Canvas();
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way binding is supported; converting back always throws.
            throw new NotImplementedException();
        }
    }
}
