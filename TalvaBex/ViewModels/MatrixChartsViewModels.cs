/*
 * Keeps one ChartViewModel per analog module and stream pair, giving every chart the same shared
 * colour list. The constructor seeds the charts from the active streams held by
 * ActiveRenderedStreamsService. ChartCollectionPointChangedMessage then adds or removes points by
 * column and row, creating a chart on its first added point and dropping it when its last point is
 * removed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using TalvaBex.Enumerations;
using TalvaBex.Messages;
using TalvaBex.Services;

namespace TalvaBex.ViewModels
{
    public class MatrixChartsViewModels : ObservableObject, IRecipient<ChartCollectionPointChangedMessage>
    {
        #region Fields
        /// <summary>
        /// A fixed palette of 16 colours created once and handed to every chart.
        /// </summary>
        private readonly List<Color> listColors;
        #endregion

        #region Properties
        public ObservableCollection<ChartViewModel> Charts { get; set; }
        #endregion

        #region Constructors & Deconstructors
        public MatrixChartsViewModels()
        {
            Charts = new ObservableCollection<ChartViewModel>();

            listColors = new List<Color>
            {
                Color.FromRgb(255, 000, 000),
                Color.FromRgb(000, 255, 000),
                Color.FromRgb(000, 000, 255),
                Color.FromRgb(255, 255, 000),
                Color.FromRgb(255, 000, 255),
                Color.FromRgb(000, 255, 255),
                Color.FromRgb(127, 255, 000),
                Color.FromRgb(127, 000, 255),
                Color.FromRgb(000, 127, 255),
                Color.FromRgb(255, 127, 000),
                Color.FromRgb(162, 255, 127),
                Color.FromRgb(010, 108, 051),
                Color.FromRgb(255, 252, 081),
                Color.FromRgb(255, 155, 242),
                Color.FromRgb(090, 254, 017),
                Color.FromRgb(000, 000, 000),
            };

            // The charts start from the set of streams that are active when the view model is
            // constructed.
            foreach (var stream in ActiveRenderedStreamsService.Instance.ActiveStreams)
            {
                Charts.Add(new ChartViewModel(stream.AnalogModuleId, stream.StreamId, stream.RealTimeChartData, listColors));
            }

            WeakReferenceMessenger.Default.Register(this);
        }

        #endregion

        #region IRecipient implementation
        /// <summary>
        /// Messages with a null Stream are ignored, and so is any operation other than Add or
        /// Remove.
        /// </summary>
        public void Receive(ChartCollectionPointChangedMessage message)
        {

            var info = message.Stream;
            if (info == null)
            {
                return;
            }

            // A chart is matched on both AnalogModuleId and StreamId, so the same stream id on two
            // different modules gives two separate charts.
            var chart = Charts.FirstOrDefault(item => item.AnalogModuleId == info.AnalogModuleId && item.StreamId == info.StreamId);
            if (message.Operation == DataOperationType.Add)
            {
                if (chart == null)
                {
                    chart = new ChartViewModel(info.AnalogModuleId, info.StreamId, info.RealTimeChartData, listColors);
                    Charts.Add(chart);
                }

                chart.ChartData.AddChartPoint(message.Column, message.Row);
            }
            else if (message.Operation == DataOperationType.Remove)
            {
                // Removing a point from a stream that has no chart does nothing.
                if (chart == null)
                {
                    return;
                }

                chart.ChartData.RemoveChartPoint(message.Column, message.Row);

                // Once a chart's last point is removed, the chart itself is dropped, and a later
                // Add creates a new one.
                if (chart.ChartData.Count == 0)
                {
                    Charts.Remove(chart);
                }
            }
        }

        #endregion
    }
}
