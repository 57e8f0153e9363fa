/*
 * Camera whose projection maps a fixed box, set by six clip properties, straight onto clip space
 * without perspective, while the view looks from Position along the inherited front vector.
 */
using OpenTK.Mathematics;
using System.ComponentModel;

namespace TalvaBex.View.Cameras
{
    public class OrthographicCamera : Camera
    {
        private float leftValue = 0f;
        private float rightValue = 1f;
        /// <summary>
        /// Top 0 with bottom 1 flips the vertical axis: y 0 maps to the top of clip space and y 1
        /// to the bottom, so coordinates grow downward like screen pixels.
        /// </summary>
        private float top = 0f;
        private float bottom = 1f;
        private float near = 0f;
        private float far = 100f;

        /// <summary>
        /// Description and Category attributes label these properties for property-grid style
        /// editors.
        /// </summary>
        [Description("The left clip")]
        [Category("Camera")]
        public float LeftValue
        {
            get => leftValue;
            set => leftValue = value;
        }

        [Description("The right clip")]
        [Category("Camera")]
        public float RightValue
        {
            get => rightValue;
            set => rightValue = value;
        }

        [Description("The top clip")]
        [Category("Camera")]
        public float Top
        {
            get => top; 
            set => top = value;
        }

        [Description("The bottom clip")]
        [Category("Camera")]
        public float Bottom
        {
            get => bottom;
            set => bottom = value;
        }

        [Description("The near clip")]
        [Category("Camera")]
        public float Near
        {
            get => near;
            set => near = value;
        }

        [Description("The far clip")]
        [Category("Camera")]
        public float Far
        {
            get => far;
            set => far = value;
        }
        public OrthographicCamera(Vector3 position, float aspectRatio) : base(position, aspectRatio)
        {
            Name = "Camera (Orthographic)";
        }

        public override Matrix4 GetProjectionMatrix()
        {
            return Matrix4.CreateOrthographicOffCenter(leftValue, rightValue, bottom, top, near, far);
        }

        public override Matrix4 GetViewMatrix()
        {
            // Target is one unit along front, so the view follows yaw and pitch rather than a
            // fixed point.
            return Matrix4.LookAt(Position, Position + front, up);
        }
    }
}
