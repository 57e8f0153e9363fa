/*
 * Keeps the data-filter and interpolation settings for a set of rendered data streams, pushes each
 * setting change to every stream's visualizer, and tracks which streams are active. A
 * SessionCollectionChangedMessage makes Receive rebuild AllStreams through RefreshStreams,
 * creating each new stream with the settings currently held in the backing fields. RefreshStreams
 * hooks every stream's PropertyChanged, so any IsActive change recalculates the image areas and
 * broadcasts an ActiveStreamsChangedMessage on the UI dispatcher. Dispose unregisters the
 * messenger and disposes the current streams.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using TalvaBex.Enumerations;
using TalvaBex.Helpers;
using TalvaBex.Messages;
using TalvaBex.Models;
using TalvaBex.Models.UIModels;

namespace TalvaBex.ViewModels
{
    public class Matrix3DViewModel : ObservableObject, IDisposable, IRecipient<SessionCollectionChangedMessage>
    {
        /// <summary>
        /// Starting filter window size, applied in the constructor and also passed to the areas
        /// helper.
        /// </summary>
        private const int DefaultFilterWindowSize = 4;
        private const int DefaultInterpolationSegmentsNumber = 2;

        #region Fields

        /// <summary>
        /// Selected expected display layout
        /// </summary>
        private DisplayLayout displayLayout;

        /// <summary>
        /// Selected expected filter type
        /// </summary>
        private FilterType filterType;

        /// <summary>
        /// Gets or sets size of the filter window
        /// </summary>
        private int filterWindowSize;

        /// <summary>
        /// Gets or sets real-time data interpolation mode
        /// </summary>
        private InterpolationType dataInterpolationMode;

        /// <summary>
        /// Gets or sets number of interpolation segments
        /// </summary>
        private int interpolationSegmentsNumber;

        #endregion

        #region UI operational properties

        /// <summary>
        /// List of available filter types
        /// </summary>
        public List<FilterTypeModel> FilterItems { get; private set; }

        /// <summary>
        /// List of available interpolation types
        /// </summary>
        public List<InterpolationTypeModel> InterpolationItems { get; private set; }

        /// <summary>
        /// List of available interpolation segments values
        /// </summary>
        public List<int> InterpolationSegmentsItems { get; private set; }

        /// <summary>
        /// List of different palette types
        /// </summary>
        public List<string> PaletteTypeItems { get; private set; }

        /// <summary>
        /// Gets rendered images areas helper object
        /// </summary>
        public RenderedImagesAreasHelper AreasHelper { get; private set; }

        /// <summary>
        /// List of all available data streams
        /// </summary>
        public ObservableCollection<RenderedStreamInfo> AllStreams { get; set; }

        /// <summary>
        /// Current available display layout
        /// </summary>
        public DisplayLayout DisplayLayout
        {
            get => displayLayout;
            set
            {
                // Only a real change is forwarded to AreasHelper and raises PropertyChanged; the
                // null check covers the period before the constructor creates AreasHelper.
                if (displayLayout != value)
                {
                    displayLayout = value;
                    if (AreasHelper != null)
                    {
                        AreasHelper.DisplayLayout = displayLayout;
                    }
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// List of available display layouts
        /// </summary>
        public List<DisplayLayout> DisplayLayouts => Enum.GetValues(typeof(DisplayLayout)).Cast<DisplayLayout>().ToList();

        /// <summary>
        /// Currently selected filter type
        /// </summary>
        public FilterType FilterType
        {
            get
            {
                return filterType;
            }
            set
            {
                // Unlike DisplayLayout, this setter has no equality check, so assigning the same
                // value still pushes it to every stream and raises PropertyChanged.
                filterType = value;

                // Only streams already in AllStreams are updated; streams created later take the
                // value from the backing field in Receive.
                foreach (var item in AllStreams)
                {
                    item.StreamVisualizer.DataFilterType = filterType;
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Size of the filter window
        /// </summary>
        public int FilterWindowSize
        {
            get
            {
                return filterWindowSize;
            }
            set
            {
                // The value is not range-checked here; each visualizer receives it as given.
                filterWindowSize = value;

                foreach (var item in AllStreams)
                {
                    item.StreamVisualizer.DataFilterWindowSize = filterWindowSize;
                }

                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Real-time data interpolation mode
        /// </summary>
        public InterpolationType DataInterpolationMode
        {
            get
            {
                return dataInterpolationMode;
            }
            set
            {
                dataInterpolationMode = value;

                foreach (var item in AllStreams)
                {
                    item.StreamVisualizer.DataInterpolationMode = dataInterpolationMode;
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Number of interpolation segments
        /// </summary>
        public int InterpolationSegmentsNumber
        {
            get
            {
                return interpolationSegmentsNumber;
            }
            set
            {
                interpolationSegmentsNumber = value;

                foreach (var item in AllStreams)
                {
                    item.StreamVisualizer.InterpolationSegmentsNumber = interpolationSegmentsNumber;
                }

                OnPropertyChanged();
            }
        }
        #endregion

        #region Constructors & Deconstructors

        /// <summary>
        /// AllStreams must be created before the setters below run, because each setter iterates it
        /// and would throw on null.
        /// </summary>
        public Matrix3DViewModel()
        {
            // Init all streams list
            AllStreams = new ObservableCollection<RenderedStreamInfo>();
            FilterItems = new List<FilterTypeModel>()
            {
                new FilterTypeModel(FilterType.None),
                new FilterTypeModel(FilterType.MovingAvegare),
                new FilterTypeModel(FilterType.MovingMedian),
                new FilterTypeModel(FilterType.MedianExponentialFilter),
            };

            InterpolationItems = new List<InterpolationTypeModel>() {
                new InterpolationTypeModel(InterpolationType.None),
                new InterpolationTypeModel(InterpolationType.Bicubic),
                new InterpolationTypeModel(InterpolationType.BiquadraticQuadratic),
                new InterpolationTypeModel(InterpolationType.BSplineCubic),
            };
            // These segment counts are the choices offered to the UI; the default of 2 set below
            // is the first of them.
            InterpolationSegmentsItems = new List<int>() { 2, 4, 6, 8 };
            PaletteTypeItems = new List<string>() { "Global settings", "Saved settings" };
            // Assigning through the properties sets the backing fields that Receive later copies
            // into new streams; at this point AllStreams is still empty, so nothing is pushed.
            InterpolationSegmentsNumber = DefaultInterpolationSegmentsNumber;
            DataInterpolationMode = InterpolationType.None;
            FilterWindowSize = DefaultFilterWindowSize;
            FilterType = FilterType.None;

            // Created after the settings, so the DisplayLayout setter's null guard is what
            // protects the earlier construction phase.
            AreasHelper = new RenderedImagesAreasHelper(DisplayLayout.Horizontal, DefaultFilterWindowSize);
            // Register messenger
            WeakReferenceMessenger.Default.Register(this);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Refreshes Streams items
        /// </summary>
        public void RefreshStreams(IList<RenderedStreamInfo> streamInfos)
        {
            // The handler is detached before disposal so that old streams stop reaching this view
            // model, and each old visualizer is released before the collection is cleared.
            foreach (var item in AllStreams)
            {
                item.PropertyChanged -= Event__PropertyChanged__RenderedStreamInfo;
                item.StreamVisualizer.Dispose();
            }
            AllStreams.Clear();

            foreach (var item in streamInfos)
            {
                // The handler is attached before IsActive is set below, so a change notification
                // from activating the first stream reaches the handler.
                item.PropertyChanged += Event__PropertyChanged__RenderedStreamInfo;
                AllStreams.Add(item);
            }

            // An empty list leaves no stream active; otherwise the first one becomes the initial
            // active stream.
            if (AllStreams.Count > 0)
            {
                AllStreams[0].IsActive = true;
            }
        }

        /// <summary>
        /// Reacts only to IsActive changes on any stream in AllStreams.
        /// </summary>
        private void Event__PropertyChanged__RenderedStreamInfo(object sender, PropertyChangedEventArgs args)
        {
            // Exit from updating AreasHelper data if it is not changed activity of a stream
            if (args.PropertyName != nameof(RenderedStreamInfo.IsActive))
            {
                return;
            }

            // Area recalculation runs on the thread that raised the event; only the message send
            // is marshalled to the dispatcher.
            AreasHelper.RecalculateImageAreas();

            GlobalVariables.Dispatcher.Invoke(new Action(() => {
                // When more than one stream is active, the message carries an empty list.
                // Otherwise it carries the zero or one active stream, so for example one active
                // stream out of three yields a one-item list.
                if (AllStreams.Where(x => x.IsActive).Count() > 1)
                {
                    WeakReferenceMessenger.Default.Send(new ActiveStreamsChangedMessage() { RenderedStreamsInfos = new List<RenderedStreamInfo>() });
                }
                else
                {
                    WeakReferenceMessenger.Default.Send(new ActiveStreamsChangedMessage() { RenderedStreamsInfos = AllStreams.Where(x => x.IsActive).ToList() });
                }
            }));

            // Raised so that bindings on AllStreams re-read the collection after an activity
            // change.
            OnPropertyChanged(nameof(AllStreams));
        }


        #endregion

        #region IDisposable implementation
        public void Dispose()
        {
            // Unregister the messenger
            WeakReferenceMessenger.Default.Unregister<SessionCollectionChangedMessage>(this);

            // Dispose all stream info objects
            foreach (var item in AllStreams)
            {
                // Here the stream info objects themselves are disposed, whereas RefreshStreams
                // disposes only each item's StreamVisualizer.
                item?.Dispose();
            }
        }

        #endregion

        #region IRecipient<T> implementation

        /// <summary>
        /// Each session becomes a new RenderedStreamInfo built from the module and stream ids plus
        /// the current interpolation and filter fields, and RefreshStreams then replaces the old
        /// list.
        /// </summary>
        public void Receive(SessionCollectionChangedMessage message)
        {
            // Recreate all streams list under newly obtained sessions
            this.RefreshStreams((from x in message.Sessions select new RenderedStreamInfo(x.AnalogModuleId, x.StreamId, interpolationSegmentsNumber, dataInterpolationMode, filterWindowSize, filterType)).ToList());
        }
        #endregion
    }
}
