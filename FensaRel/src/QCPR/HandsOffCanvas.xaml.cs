/*
 * Builds a Canvas for a multi-binding in two layers. The first is a horizontal gradient rectangle
 * whose yellow opacity follows where each DepthItem sample sits against two band limits. The
 * second is a set of light-gray vertical ticks with m:ss labels covering the most recent width of
 * X. The band limits are mapped into canvas pixels with the same formula as the samples' Y axis.
 * Exceptions are swallowed, and whatever was already added is still returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace FensaRel.QCPR
{
    public class HandsOffCanvasConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Canvas myCanvas = new Canvas();

            try
            {
                // Expected order: sample list, the low..high axis range that spans width, width,
                // the lowest..highest value range, targetHeight, hubHigh, hubLow.
                List<DepthItem> content = (List<DepthItem>)values[0];
                double low = (double)values[1];
                double high = (double)values[2];
                double width = (double)values[3];
                double lowest = (double)values[4];
                double highest = (double)values[5];
                double targetHeight = (double)values[6];
                double hubHigh = (double)values[7];
                double hubLow = (double)values[8];

                // Maps lowest to targetHeight and highest to 0, so the limits are comparable with
                // sample Y.
                hubHigh = targetHeight - (targetHeight * (hubHigh - lowest) / (highest - lowest));
                hubLow = targetHeight - (targetHeight * (hubLow - lowest) / (highest - lowest));

                    LinearGradientBrush gradiantBrush = new LinearGradientBrush();
                    gradiantBrush.StartPoint = new Point(0,0);
                    gradiantBrush.EndPoint = new Point(1,0);

                    gradiantBrush.GradientStops = new GradientStopCollection();

                    if (content.Count > 1)
                    {
                        // How to create a gradiantbrush with gradientstops from - to x in graph given width and format

                        Point from = new Point(content[0].X, content[0].Y);
                        Point to = new Point(content[content.Count-1].X, content[content.Count-1].Y);

                        // W is the samples' X span, kept at least 1 so the stop offsets never
                        // divide by zero. For samples in increasing X, the offsets run from 0 to 1
                        // across the brush.
                        double W = to.X - from.X;
                        if (W < 1)
                        { W = 1; }

                        for (int i = 0; i < content.Count; i++)
                        {
                            Point currentpoint = new Point(content[i].X, content[i].Y);

                            // Only samples with Y at most hubHigh add a stop. Y below hubLow is
                            // fully opaque. Example: targetHeight 200, hubLow 50 and Y 90 give
                            // (200 - 40) / 200 = 0.8, so alpha is 204.
                            if (currentpoint.Y <= hubHigh)
                            {
                                double tmpHeight = content[i].Y;
                                if (tmpHeight < hubLow)
                                {
                                    tmpHeight = 1.0;
                                }
                                else
                                {
                                    tmpHeight = (targetHeight - (tmpHeight - hubLow)) / targetHeight;
                                } 

                                gradiantBrush.GradientStops.Add(new GradientStop(Color.FromArgb((byte)(255.0 * tmpHeight), 255, 255, 0), ((double)(currentpoint.X - from.X) / W)));
                            }

                        }

                        // The gradient fills a rectangle starting at the first sample's X, W wide,
                        // over the upper half of the canvas.
                        Rectangle outsideWired = new Rectangle();
                        outsideWired.Fill = gradiantBrush;
                        outsideWired.Width = W;
                        outsideWired.Height = (targetHeight / 2);
                        

                        Canvas.SetLeft(outsideWired, from.X);
                        Canvas.SetTop(outsideWired, 0);
                        myCanvas.Children.Add(outsideWired);
                    }

                    // Mark every second, label every 15 secs
                    if (content.Count > 0)
                    {

                        // Converts the last sample's X, and the X one width earlier, to axis units
                        // with low + (high - low) * x / width. Example: low 0, high 30, width 600
                        // and last X 900 give 15 to 45, labelled 0:15, 0:30 and 0:45.
                        double numLinesStart = ((low + (high - low) * (content[content.Count - 1].X - width) / width));
                        double numLinesEnd = ((low + (high - low) * (content[content.Count - 1].X) / width));

                        // At most 100 ticks are drawn. Each j maps back to a pixel X truncated to
                        // an integer.
                        for (int i = 0, j = (int)numLinesStart; j <= numLinesEnd && i < 100; i++, j++)
                        {
                            Rectangle wired = new Rectangle();
                            wired.Fill = Brushes.LightGray;
                            wired.Width = 2;
                            wired.Height = targetHeight - 20;
                            double x = (int)(width * (j - low) / (high - low));
                            Canvas.SetLeft(wired, x);
                            Canvas.SetTop(wired, 0);
                            myCanvas.Children.Add(wired);

                            // Each j divisible by 15 gets a label read as seconds, shifted 10
                            // pixels left and placed below the tick.
                            if (j % 15 == 0)
                            {
                                TextBlock time = new TextBlock();
                                time.FontSize = 12;
                                time.Foreground = Brushes.LightGray;

                                time.Text = TimeSpan.FromSeconds(j).ToString(@"m\:ss");
                                Canvas.SetLeft(time, x - 10);
                                Canvas.SetTop(time, targetHeight - 19);
                                myCanvas.Children.Add(time);
                            }
                        }

                        
                    }

                }
            catch
            {
            }
            // The canvas is returned even after an exception, so a failure midway leaves it partly
            // filled.
            return myCanvas;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
