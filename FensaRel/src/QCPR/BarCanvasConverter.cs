/*
 * Turns a list of samples already mapped to pixels into a Canvas of vertical bars, one per sample.
 * Each bar is centred on the sample's X and stands from its Y down to the bottom of the drawing
 * height. Two threshold values arrive in data units and are first mapped to pixel rows. Each bar
 * then gets one of two horizontal gradient brushes, depending on which band its top falls in. A
 * failing sample drops only its own bar, and failing inputs as a whole give an empty Canvas.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;

namespace FensaRel.QCPR
{
  public class BarCanvasConverter : IMultiValueConverter
  {
    /// <summary>
    /// Inputs are positional: 0 is the sample list, 4 and 5 are the data range of the Y axis, and 6
    /// is the drawing height in pixels. 7 and 8 are the two threshold values in data units, and 9
    /// is the bar width.
    /// </summary>
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        List<DepthItem> items = (List<DepthItem>)values[0];
        double actualWidth = (double)values[1];
        double actualHeight = (double)values[2];
        double maxValidY = (double)values[3];

        double minY = (double)values[4];
        double maxY = (double)values[5];
        double actualHeight2 = (double)values[6];

        double PointMaxY = (double)values[7];
        double PointMinY = (double)values[8];
        double Thickness = (double)values[9];

        // Maps a data value to a pixel row with Y growing downward, so minY lands at the bottom
        // and maxY at the top. For minY 0, maxY 100 and height 200, a value of 60 becomes 200 -
        // 200*60/100 = 80.
        PointMaxY = actualHeight2 - (actualHeight2 * (PointMaxY - minY) / (maxY - minY));

        PointMinY = actualHeight2 - (actualHeight2 * (PointMinY - minY) / (maxY - minY));

        Canvas canvas = new Canvas();

        LinearGradientBrush yellowGradientBrush = new LinearGradientBrush();
        yellowGradientBrush.StartPoint = new Point(0, 0);
        yellowGradientBrush.EndPoint = new Point(1, 0);

        yellowGradientBrush.GradientStops = new GradientStopCollection();
        yellowGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#8F8706"), 0));
        yellowGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFF447"), 0.3));
        yellowGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFF447"), 0.4));
        yellowGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#C7B900"), 1));

        LinearGradientBrush blueGradientBrush = new LinearGradientBrush();
        blueGradientBrush.StartPoint = new Point(0, 0);
        blueGradientBrush.EndPoint = new Point(1, 0);

        blueGradientBrush.GradientStops = new GradientStopCollection();
        blueGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#367E98"), 0));
        blueGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#67CFF6"), 0.3));
        blueGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#A2DEF9"), 0.35));
        blueGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#7DD4F7"), 0.4));
        blueGradientBrush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#449FBF"), 1));

        int i;
        for (i = 0; i < items.Count; i++)
        {
          Point p = new Point(items[i].X, items[i].Y);

          try
          {
            // A sample below the bottom edge is pulled up to one pixel above it, so its bar has a
            // height of 1 instead of a negative height. For height 200, a Y of 230 puts the bar at
            // row 199.
            if (actualHeight2 - p.Y < 0)
            {
              p = new Point(p.X, actualHeight2 - 1);
            }

            // Blue is used only where the top lies between the two mapped rows. Take range 0 to
            // 100 and height 200, with input 7 at 30 (row 140) and input 8 at 60 (row 80). A top
            // at row 100 is blue, while rows 50 and 150 are yellow.
            if (p.Y < PointMinY)
            {
              Rectangle rec = new Rectangle();
              rec.Fill = yellowGradientBrush;
              rec.Width = Thickness;
              rec.Height = actualHeight2 - p.Y;
              Canvas.SetLeft(rec, p.X - Thickness / 2);
              Canvas.SetTop(rec, p.Y);
              canvas.Children.Add(rec);
            }
            else if (p.Y < PointMaxY)
            {
              Rectangle rec = new Rectangle();
              rec.Fill = blueGradientBrush;
              rec.Width = Thickness;
              rec.Height = actualHeight2 - p.Y;
              Canvas.SetLeft(rec, p.X - Thickness / 2);
              Canvas.SetTop(rec, p.Y);
              canvas.Children.Add(rec);
            }
            else
            {
              Rectangle rec = new Rectangle();
              rec.Fill = yellowGradientBrush;
              rec.Width = Thickness;
              rec.Height = actualHeight2 - p.Y;
              Canvas.SetLeft(rec, p.X - Thickness / 2);
              Canvas.SetTop(rec, p.Y);
              canvas.Children.Add(rec);

            }
          }
          catch { }
        }
        return canvas;
      }
      catch (Exception e)
      {
        return new Canvas();
      }
    }


    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new System.NotSupportedException();
    }
  }
}
