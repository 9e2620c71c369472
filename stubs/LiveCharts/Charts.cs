// Stand-in for LiveCharts 0.9 (LiveCharts and LiveCharts.Wpf, not served): the series and mapper types
// that DiverField.WpfClient's DataGraphViewModel builds, and a CartesianChart control for its view that
// holds the series and axes but draws nothing (no chart renderer).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LiveCharts.Definitions.Series;

namespace LiveCharts.Definitions.Series
{
	public interface ISeriesView
	{
	}
}

namespace LiveCharts
{
	/// <summary>
	/// A plain list here. LiveCharts' ChartValues raises change notifications and tracks its chart
	/// points, but adding or removing values here notifies nothing.
	/// </summary>
	public class ChartValues<T> : List<T>
	{
	}

	public class SeriesCollection : ObservableCollection<ISeriesView>
	{
		/// <summary>
		/// The configuration is only kept. LiveCharts would use it to turn each value into a chart
		/// point, but nothing here reads it.
		/// </summary>
		public SeriesCollection(object configuration)
		{
			Configuration = configuration;
		}

		public object Configuration { get; }
	}
}

namespace LiveCharts.Configurations
{
	public class CartesianMapper<T>
	{
		public Func<T, double> XSelector { get; private set; }

		public Func<T, double> YSelector { get; private set; }

		public CartesianMapper<T> X(Func<T, double> selector)
		{
			XSelector = selector;
			return this;
		}

		public CartesianMapper<T> Y(Func<T, double> selector)
		{
			YSelector = selector;
			return this;
		}
	}

	public static class Mappers
	{
		public static CartesianMapper<T> Xy<T>() => new CartesianMapper<T>();
	}
}

namespace LiveCharts.Wpf
{
	public class LineSeries : ISeriesView
	{
		public string Title { get; set; }
		public System.Collections.IList Values { get; set; }
		public bool DataLabels { get; set; }
		public Geometry PointGeometry { get; set; }
		public Brush Fill { get; set; }
		public Brush Stroke { get; set; }
		public double LineSmoothness { get; set; }
	}

	public static class DefaultGeometries
	{
		public static Geometry Circle => new EllipseGeometry(new Point(0, 0), 1, 1);
	}

	public class CartesianChart : Control
	{
		public static readonly DependencyProperty SeriesProperty =
			DependencyProperty.Register(nameof(Series), typeof(SeriesCollection), typeof(CartesianChart));

		public SeriesCollection Series
		{
			get => (SeriesCollection)GetValue(SeriesProperty);
			set => SetValue(SeriesProperty, value);
		}

		public Collection<Axis> AxisX { get; } = new Collection<Axis>();
	}

	public class Axis : FrameworkElement
	{
		public static readonly DependencyProperty LabelFormatterProperty =
			DependencyProperty.Register(nameof(LabelFormatter), typeof(Func<double, string>), typeof(Axis));

		public Func<double, string> LabelFormatter
		{
			get => (Func<double, string>)GetValue(LabelFormatterProperty);
			set => SetValue(LabelFormatterProperty, value);
		}

		public Separator Separator { get; set; }
	}

	public class Separator : FrameworkElement
	{
		public static readonly DependencyProperty StepProperty =
			DependencyProperty.Register(nameof(Step), typeof(double), typeof(Separator));

		public double Step
		{
			get => (double)GetValue(StepProperty);
			set => SetValue(StepProperty, value);
		}
	}
}
