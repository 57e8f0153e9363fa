/*
 * Bindable set of summary values for one stream and analog module, where each statistic raises a
 * property-change notification through the toolkit's ObservableObject when it is assigned a
 * different value.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace TalvaBex.Models;

public class StatisticsModel : ObservableObject
{
    public int StreamId { get; set; }

    public int AnalogModuleId { get; set; }

    /// <summary>
    /// Starts at -1 until a package id is assigned.
    /// </summary>
    private int packageId = -1;

    public int PackageId
    {
        get => packageId;
        set
        {
            // Unlike the statistics below, PackageId notifies on every assignment, even when the
            // value is unchanged.
            packageId = value;
            OnPropertyChanged(nameof(PackageId));
        }
    }

	private double min;

	public double Min
	{
		get { return min; }
		set
		{
			// Equal values are skipped to avoid redundant change notifications; a NaN never
			// compares equal, so assigning NaN always notifies.
			if (value != min)
			{
				min = value;
				OnPropertyChanged(nameof(Min));
			}
		}
	}

	private double max;

	public double Max
	{
		get { return max; }
		set
		{
			if (value != max)
			{
				max = value;
				OnPropertyChanged(nameof(Max));
			}
		}
	}

	private double percentile25;

	public double Percentile25
	{
		get { return percentile25; }
		set
		{
			if (value != percentile25)
			{
				percentile25 = value;
				OnPropertyChanged(nameof(Percentile25));
			}
		}
	}

	private double percentile50;

	public double Percentile50
	{
		get { return percentile50; }
		set
		{
			if (value != percentile50)
			{
				percentile50 = value;
				OnPropertyChanged(nameof(Percentile50));
			}
		}
	}


	private double percentile75;

	public double Percentile75
	{
		get { return percentile75; }
		set
		{
			if (value != percentile75)
			{
				percentile75 = value;
				OnPropertyChanged(nameof(Percentile75));
			}
		}
	}


	private double average;

	public double Average
	{
		get { return average; }
		set
		{
			if (value != average)
			{
				average = value;
				OnPropertyChanged(nameof(Average));
			}
		}
	}

	private double sum;

	public double Sum
	{
		get { return sum; }
		set
		{
			if (value != sum)
			{
				sum = value;
				OnPropertyChanged(nameof(Sum));
			}
		}
	}
}
