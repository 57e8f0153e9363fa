/*
 * Keeps the display state for one stream of an analog module: its ids, display name, area and
 * current sample package, with the column and row counts of that package cached beside it. The
 * constructor builds a visualization helper seeded with the interpolation and filter settings, and
 * Dispose releases that helper. Only IsActive raises a change notification; the other setters do
 * not.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TalvaBex.Enumerations;
using TalvaBex.Extensions;
using TalvaBex.FrameDataProcessing;
using TalvaBex.FrameDataProcessing.MatrixCharts;
using TalvaBex.Helpers;

namespace TalvaBex.Models;

public class RenderedStreamInfo : ObservableObject, IDisposable
{
    private readonly object lockObject = new();
    private DataSamplePackage? currentDataPackage = null;
    private bool isActive = false;

    public ChartDataCollection RealTimeChartData { get; }

    public StreamVisualizationHelper StreamVisualizer { get; private set; }

    public int AnalogModuleId { get; set; }
    public int StreamId { get; set; }
    public string? Name { get; set; }

    public RenderedArea? Area { get; set; }

    public int ColumnsNumber { get; set; }

    public int RowsNumber { get; set; }

    public DataSamplePackage? CurrentDataPackage
    {
        get => this.currentDataPackage;
        set
        {
            // A null assignment is ignored, so the previous package and its dimensions stay in
            // place.
            if (value == null) { }
            else if (this.currentDataPackage != value)
            {
                // The package and its column and row counts are replaced together under
                // lockObject.
                lock (this.lockObject)
                {
                    this.currentDataPackage = value;
                    ColumnsNumber = this.currentDataPackage.GetColumnsNumber();
                    RowsNumber = this.currentDataPackage.GetRowsNumber();
                }
            }
        }
    }

    public bool IsActive { get => this.isActive; set { this.isActive = value; this.OnPropertyChanged(nameof(this.IsActive)); } }

    public RenderedStreamInfo(int analogModuleId, int streamId, int initialInterpolationSegmentsNumberValue, InterpolationType initialDataInterpolationMode, int initialFilterWindowSize, FilterType initialFilterTypeValue)
    {
        this.AnalogModuleId = analogModuleId;
        this.StreamId = streamId;
        // For example, module 3 and stream 1 give "Stream 3.1".
        this.Name = $"Stream {AnalogModuleId}.{StreamId}";
        // The helper receives this instance before RealTimeChartData is assigned below.
        this.StreamVisualizer = new(this)
        {
            InterpolationSegmentsNumber = initialInterpolationSegmentsNumberValue,
            DataInterpolationMode = initialDataInterpolationMode,
            DataFilterWindowSize = initialFilterWindowSize,
            DataFilterType = initialFilterTypeValue,
        };
        this.RealTimeChartData = new();
    }

    public void Dispose()
    {
        // Only the helper is released here.
        StreamVisualizer?.Dispose();
    }

    public override string ToString()
    {
        return Name;
    }
}
