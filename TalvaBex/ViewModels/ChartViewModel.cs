using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TalvaBex.ExcelFileExport;
using TalvaBex.FrameDataProcessing;
using TalvaBex.FrameDataProcessing.MatrixCharts;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using OxyPlot.Wpf;
using TalvaBex.Messages;
using CommunityToolkit.Mvvm.Messaging;
using System.Windows.Media;
using System.ComponentModel.DataAnnotations;
using DataSample = TalvaBex.FrameDataProcessing.DataSample;
using TalvaBex.DeviceSession;

namespace TalvaBex.ViewModels
{
    /// <summary>
    /// View model for the matrix window
    /// </summary>
    public partial class ChartViewModel : ObservableObject,
        IRecipient<ClearPlotsMessage>,
        IRecipient<NewDataSamplePackagesMessage>,
        IRecipient<ChartDataUpdateRequest>
    {
        /// <summary>
        /// Graph points count limit
        /// </summary>
        private const int DataCountLimit = 100000;

        /// <summary>
        /// OxyPlot model
        /// </summary>
        public PlotModel PlotModel
        {
            get;
            private set;
        }

        /// <summary>
        /// Chart title
        /// </summary>
        public string Title
        {
            get
            {
                // A standalone window has both ids 0; otherwise the title reads like "stream 3.2".
                if (AnalogModuleId == 0 && StreamId == 0)
                {
                    return "Matrix real-time values";
                }
                else
                {
                    return $"Matrix real-time values (stream {AnalogModuleId}.{StreamId})";
                }
            }
        }

        /// <summary>
        /// Generated property; a change also raises a notification for DataPackageCounterString.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(DataPackageCounterString))]
        private int dataPackageCounter;

        /// <summary>
        /// Display string for number of MatrixSamplePackages received
        /// </summary>
        public string DataPackageCounterString
        {
            get
            {
                // Below the limit the count is shown, at exactly the limit the limit notice is
                // shown, and above it the label is empty.
                if (DataPackageCounter < DataCountLimit) return $"Data packages: {DataPackageCounter}";
                else if (DataPackageCounter == DataCountLimit) return $"Data limit is achieved ({DataCountLimit} data packages)";
                else return string.Empty;
            }
        }

        /// <summary>
        /// Colors for graph lines
        /// </summary>
        public IList<Color> Colors;

        /// <summary>
        /// Whether the data in graphics is being updated or not
        /// </summary>
        private volatile bool dataUpdating;

        /// <summary>
        /// Stream ID, if the graph window is alone it has 0, if it is a part of device's data then it has number from 1 to 8
        /// </summary>
        public int StreamId
        {
            get;
            set;
        }

        /// <summary>
        /// Device ID
        /// </summary>
        public int AnalogModuleId
        {
            get;
            set;
        }


        private ChartDataCollection chartData;

        /// <summary>
        /// Specially parsed data for charts (time axis and data for specific points)
        /// </summary>
        public ChartDataCollection ChartData
        {
            get
            {
                return chartData;
            }
            private set
            {
                chartData = value;
            }
        }

        /// <summary>
        /// Create compound notify chart view model
        /// </summary>
        /// <param name="chartData"></param>
        /// <param name="colors"></param>
        public ChartViewModel(int analogModuleId, int streamId, ChartDataCollection chartData, IList<Color> colors) : base()
        {
            ChartData = chartData;
            Colors = colors;

            var xAxis = new LinearAxis()
            {
                Position = AxisPosition.Bottom,
                Title = "Time",
                IntervalLength = 100,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.None,
            };
            var yAxis = new LinearAxis()
            {
                Position = AxisPosition.Left,
                Title = "Value",
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.None
            };

            StreamId = streamId;
            AnalogModuleId = analogModuleId;
            // Title depends on the ids, so it is read only after they are assigned.
            PlotModel = new PlotModel() { Title = Title };
            PlotModel.Axes.Add(xAxis);
            PlotModel.Axes.Add(yAxis);
            PlotModel.Legends.Add(
                    new Legend()
                    {
                        LegendTitle = "Points",
                        LegendPosition = LegendPosition.RightBottom,
                        LegendBackground = OxyColor.FromRgb(220, 220, 220),
                        LegendBorder = OxyColor.FromRgb(0, 0, 0),
                        LegendBorderThickness = 1
                    }
                );

            // The messenger holds weak references, so registering does not keep this view model
            // alive.
            WeakReferenceMessenger.Default.Register<ClearPlotsMessage>(this);
            WeakReferenceMessenger.Default.Register<NewDataSamplePackagesMessage>(this);
            WeakReferenceMessenger.Default.Register<ChartDataUpdateRequest>(this);
        }

        /// <summary>
        /// Export chart to png, xlsx or pdf file
        /// </summary>
        [RelayCommand]
        private void Export()
        {
            //graph size
            const int WIDTH = 600;
            const int HEIGHT = 200;

            //Export
            var filedialog = new SaveFileDialog()
            {
                Title = "Save file",
                Filter = "Image file (*.png)|*.png | Excel file (*.xlsx)|*.xlsx | Pdf file (*.pdf)|*.pdf",
                OverwritePrompt = true
            };
            // A cancelled dialog writes nothing.
            if (filedialog.ShowDialog() != DialogResult.OK) return;
            var fileName = filedialog.FileName;

            // The format is picked by the extension the chosen file name ends with.
            if (fileName.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
            {
                // PNG is written at three times the base size, 1800 by 600 pixels, for a sharper
                // image.
                PngExporter pngExporter = new()
                {
                    Width = WIDTH * 3,
                    Height = HEIGHT * 3
                };
                // The background is set on the live model, so it stays white on screen after
                // export.
                PlotModel.Background = OxyColors.White;
                pngExporter.ExportToFile(PlotModel, fileName);
            }
            else if (fileName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
            {
                // The spreadsheet is built from the collected ChartData, not from the rendered
                // plot.
                MatrixChartExport matrixChartExport = new MatrixChartExport(ChartData);
                matrixChartExport.CreatePackage(fileName);
            }
            else if (fileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
            {
                // PDF uses the base 600 by 200 size, and the file stream is disposed once the
                // export returns.
                using (FileStream outputFileStream = File.Create(fileName))
                {
                    PdfExporter pdfExporter = new PdfExporter
                    {
                        Width = WIDTH,
                        Height = HEIGHT,
                    };
                    pdfExporter.Export(PlotModel, outputFileStream);
                }
            }
        }

        //Public interface
        //======================================================
        /// <summary>
        /// Add a line to the graph, the data of which is connected to the value at the following coordinates loaded from device's frame data
        /// </summary>
        /// <param name="column">Column number</param>
        /// <param name="row">Row number</param>
        public void OnAddMatrixPoint(int column, int row)
        {
            // Each line needs its own color, so a new point is ignored once there are as many
            // points as colors.
            if (ChartData.Count >= Colors.Count)
            {
                return;
            }
            // Waits until no refresh or clear holds the flag before changing the point set.
            while (dataUpdating)
            {
                Thread.Sleep(5);
            }
            ChartData.AddChartPoint(column, row);
        }


        /// <summary>
        /// Remove line from the graph
        /// </summary>
        /// <param name="column">Column number</param>
        /// <param name="row">Row number</param>
        public void OnRemoveMatrixPoint(int column, int row)
        {
            while (dataUpdating)
            {
                Thread.Sleep(5);
            }
            // The description returned here is the title of the series drawn for this point.
            string desc = ChartData.RemoveChartPoint(column, row);
            var series = PlotModel.Series.FirstOrDefault(l => l.Title == desc);
            if (series is not null)
            {
                PlotModel.Series.Remove(series);
                // Redrawn at once, since no refresh follows once the last point is gone.
                PlotModel.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// Clear dataset col + row
        /// </summary>
        private void ClearDataset()
        {
            while (dataUpdating)
            {
                Thread.Sleep(5);
            }
            // Holding the flag makes refresh and incoming packages wait while data and series are
            // cleared.
            dataUpdating = true;
            ChartData.Clear();
            PlotModel.Series.Clear();
            PlotModel.InvalidatePlot(true);
            // Resetting the counter restarts counting against DataCountLimit.
            DataPackageCounter = 0;
            dataUpdating = false;
        }

        /// <summary>
        /// Process data from device's frame data
        /// </summary>
        /// <param name="dataSamplePackage">Frame data</param>
        private void OnMatrixSamplePackageReceived(DataSamplePackage dataSamplePackage)
        {
            // Packages are counted until the counter reaches DataCountLimit, and later packages are
            // dropped until a clear resets it.
            if (DataPackageCounter >= DataCountLimit) { return; }
            // With no points selected, packages are neither counted nor stored, so the next tick
            // has nothing new to draw.
            if (ChartData.Count == 0) { return; }
            while (dataUpdating)
            {
                Thread.Sleep(1);
            }
            DataPackageCounter++;
            // The lock keeps a refresh on another thread from enumerating the data meanwhile.
            lock (ChartData)
            {
                ChartData.ProcessFrameData(dataSamplePackage.ToDataSample());
            }
        }

        /// <summary>
        /// Last updated value on data update
        /// </summary>
        private int lastDataCounterValueOnDataUpdate = 0;

        /// <summary>
        /// Update graphic data on tick
        /// </summary>
        private void ChartDataRefresh()
        {
            // A tick redraws only if packages arrived since the last redraw; if the counter reads
            // 250 on two ticks in a row, the second does nothing.
            if (lastDataCounterValueOnDataUpdate == DataPackageCounter)
            {
                return;
            }
            lastDataCounterValueOnDataUpdate = DataPackageCounter;
            while (dataUpdating)
            {
                Thread.Sleep(1);
            }
            // While set, adding, removing, clearing and incoming packages wait until the series
            // are rebuilt.
            dataUpdating = true;
            int colorIndex = 0;
            lock (ChartData)
            foreach (var chartMatrixPoint in ChartData)
            {
                try
                {
                    // Each point takes the next color; points past the last color are not drawn.
                    if (colorIndex >= Colors.Count) break;
                    var color = Colors[colorIndex++];
                    string desc = chartMatrixPoint.Description;
                    // The series is matched to the point by title, which is the point's
                    // description, so remove and refresh find the same series.
                    var series = PlotModel.Series.FirstOrDefault(l => l.Title == desc);
                    if (series == null)
                    {
                        series = new LineSeries()
                        {
                            Title = desc,
                            RenderInLegend = true,
                            Color = OxyColor.FromArgb(color.A, color.R, color.G, color.B)
                        };
                        PlotModel.Series.Add(series);
                    }
                    PlotModel.InvalidatePlot(true);

                    //Point axis
                    IEnumerable<double> xs = chartMatrixPoint.GetTimeAxisData();
                    // The session is looked up for every point, and a missing session ends the
                    // refresh for all remaining points.
                    var sessionInfo = GlobalVariables.SessionsCollection[AnalogModuleId, StreamId];
                    if (sessionInfo == null)
                    {
                        break;
                    }
                    var calibrationData = sessionInfo.CalibrationData;

                    (series as LineSeries).Points.Clear();
                    // Calibration coefficient and offset apply only when the session enables value
                    // mapping; otherwise values are requested with coefficient 1 and offset 0.
                    if (calibrationData != null && calibrationData.EnableValueMapping)
                    {
                        // Zip pairs time and value by position and stops at the shorter sequence,
                        // so any surplus items are dropped.
                        var zip = xs.Zip(
                                                    chartMatrixPoint.GetMeasuredValuesData(
                                                        true,
                                                        calibrationData.MeasureCoefficient,
                                                        calibrationData.MeasureOffset),
                                                    (x, y) => new DataPoint(x, y));
                        (series as LineSeries).Points.AddRange(zip);
                    }
                    else
                    {
                        var zip = xs.Zip(
                                                    chartMatrixPoint.GetMeasuredValuesData(false, 1f, 0f),
                                                    (x, y) => new DataPoint(x, y));
                        (series as LineSeries).Points.AddRange(zip);
                    }
                    PlotModel.InvalidatePlot(true);
                }
                catch
                {
                    //Nothing to do here
                }
            }
            // Errors for a single point are swallowed inside the loop, so the flag is always
            // released here.
            dataUpdating = false;
        }

        //Messaging Implementation
        //=====================================================
        /// <summary>
        /// Process message for graph clearing
        /// </summary>
        /// <param name="message">Incoming message from other tab</param>
        public void Receive(ClearPlotsMessage message)
        {
            // A null message is ignored.
            if (message is null) return;
            ClearDataset();
        }

        /// <summary>
        /// Process data for graphs
        /// </summary>
        /// <param name="message"></param>
        public void Receive(NewDataSamplePackagesMessage message)
        {
            var samples = message.DataSamplePackages;
            foreach (var package in samples)
            {
                // The message carries packages for all streams; only those of this module and
                // stream are used.
                if (package.AnalogModuleId == AnalogModuleId && package.StreamId == StreamId)
                {
                    OnMatrixSamplePackageReceived(package);
                }
            }
        }

        /// <summary>
        /// Process data for graph on tick
        /// </summary>
        public void Receive(ChartDataUpdateRequest message)
        {
            // Called on every tick; it redraws only when new packages arrived.
            ChartDataRefresh();
        }
    }
}
