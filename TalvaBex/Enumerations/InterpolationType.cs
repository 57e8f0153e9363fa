using TalvaBex.Models.UIModels;

namespace TalvaBex.Enumerations
{
    /// <summary>
    /// The explicit numbers keep each member's value fixed if members are reordered or added.
    /// </summary>
    public enum InterpolationType
    {
        /// <summary>
        /// None is 0, the enum default, so an unset field means no interpolation.
        /// </summary>
        None = 0,

        /// <summary>
        /// Bilinear interpolation
        /// </summary>
        BiLinear = 1,

        /// <summary>
        /// Bicubic interpolation, where curves are splines.
        /// </summary>
        BiCubicSpline = 2,

        /// <summary>
        /// Bicubic interpolation, where curves are triangular functions.
        /// </summary>
        BiCubicTriangular = 3,

        /// <summary>
        /// Bicubic interpolation, where curves are bell functions.
        /// </summary>
        BiCubicBell = 4,

        /// <summary>
        /// Bicubic interpolation, where curves are Catmull–Rom splines.
        /// </summary>
        BiCubicCatMull = 5,

        /// <summary>
        /// Cosine interpolation
        /// </summary>
        Cosine = 6,

        /// <summary>
        /// Linear interpolation
        /// </summary>
        Linear = 7
    }

    public class InterpolationTypeModel : AEnumModel<InterpolationType>
    {
        public InterpolationTypeModel(InterpolationType value) : base(value)
        {
        }

        /// <summary>
        /// Name is the display text. Any value without a case below falls to the default text.
        /// </summary>
        public override void SetName(InterpolationType value)
        {
            switch (value)
            {
                case InterpolationType.None:
                    Name = "None";
                    break;

                case InterpolationType.BiLinear:
                    Name = "BiLinear";
                    break;

                case InterpolationType.BiCubicSpline:
                    Name = "BiCubic Spline";
                    break;

                case InterpolationType.BiCubicTriangular:
                    Name = "BiCubic Triangular";
                    break;

                case InterpolationType.BiCubicBell:
                    Name = "BiCubic Bell";
                    break;

                case InterpolationType.BiCubicCatMull:
                    Name = "BiCubic Catmull-Rom";
                    break;

                case InterpolationType.Cosine:
                    Name = "Cosine";
                    break;

                case InterpolationType.Linear:
                    Name = "Linear";
                    break;

                default:
                    Name = "Wrong value";
                    break;

            }
        }

    }
}
