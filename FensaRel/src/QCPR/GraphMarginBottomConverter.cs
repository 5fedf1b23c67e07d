/*
 * Three converters turn a data value into a Thickness margin: the value's share of the range,
 * times a pixel length. Inputs are the value, the range minimum, the range maximum and the length,
 * in that order. A first input that is not a double, or any cast or index failure, gives a zero
 * margin.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace FensaRel.QCPR
{
  public class GraphMarginBottomConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        if (values[0] is double)
        {
          double PointMinY = (double)values[0];
          double minY = (double)values[1];
          double maxY = (double)values[2];
          double actualHeight = (double)values[3];

          if (maxY == minY)
            return new Thickness(0, 0, 0, 0); // Prevent division by zero

          // The bottom margin grows with the value: value 60, range 0 to 100 and height 200 give
          // 120. Only an equal range is refused here, so a reversed range still produces a margin.
          return new Thickness(0, 0, 0, actualHeight * (PointMinY - minY) / (maxY - minY));
        }

        return new Thickness(0, 0, 0, 0);
      }
      catch
      {
        return new Thickness(0, 0, 0, 0);
      }
    }


    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }

  public class GraphMarginNegativeLeftConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        if (values[0] is double)
        {
          double PointMinY = (double)values[0];
          double minY = (double)values[1];
          double maxY = (double)values[2];
          double actualHeight = (double)values[3];

          // Unlike the bottom converter, a reversed range, with maxY below minY, also gives zero.
          if (maxY <= minY)
            return new Thickness(0, 0, 0, 0); // Prevent division by zero

          // This is the same distance as the left converter, negated: value 60, range 0 to 100 and
          // length 200 give a left margin of -120.
          return new Thickness(-actualHeight * (PointMinY - minY) / (maxY - minY), 0, 0, 0);
        }

        return new Thickness(0, 0, 0, 0);
      }
      catch
      {
        return new Thickness(0, 0, 0, 0);
      }
    }


    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }


  public class GraphMarginLeftConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        if (values[0] is double)
        {
          double PointMinY = (double)values[0];
          double minY = (double)values[1];
          double maxY = (double)values[2];
          double actualHeight = (double)values[3];


          if (maxY <= minY)
            return new Thickness(0, 0, 0, 0); // Prevent division by zero

          return new Thickness(actualHeight * (PointMinY - minY) / (maxY - minY), 0, 0, 0);
        }

        return new Thickness(0, 0, 0, 0);
      }
      catch
      {
        return new Thickness(0, 0, 0, 0);
      }
    }


    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
