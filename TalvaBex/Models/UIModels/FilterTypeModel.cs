/*
 * Gives each FilterType value a short label for UI binding; the base constructor calls SetName, so
 * Name is filled as soon as the model is built.
 */
using TalvaBex.Enumerations;

namespace TalvaBex.Models.UIModels
{
    public class FilterTypeModel : AEnumModel<FilterType>
    {
        public FilterTypeModel(FilterType value) : base(value)
        {
        }

        /// <summary>
        /// Runs from the base constructor before this class's constructor body, so it may only rely
        /// on the value passed in.
        /// </summary>
        public override void SetName(FilterType value)
        {
            switch (value)
            {
                case FilterType.NoFiltration:
                    Name = "None";
                    break;
                case FilterType.MovingAverageFilter:
                    Name = "Mean";
                    break;
                case FilterType.MedianFilter:
                    Name = "Median";
                    break;
                case FilterType.SymmetricNearestNeighbour:
                    Name = "SNN";
                    break;
                case FilterType.MovingAverageCumulativeFilter:
                    Name = "Average cumulative";
                    break;
                case FilterType.MovingAverageWeightedFilter:
                    Name = "Average weighted";
                    break;
                case FilterType.KalmanFilter:
                    Name = "Kalman";
                    break;
                // Any FilterType value with no case here, such as a cast integer, shows as "Wrong
                // value" instead of throwing.
                default:
                    Name = "Wrong value";
                    break;
            }
        }
    }
}
