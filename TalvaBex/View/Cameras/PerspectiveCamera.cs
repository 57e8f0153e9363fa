/*
 * Camera with a perspective projection built from a vertical field of view, the inherited aspect
 * ratio and near and far distances.
 */
using OpenTK.Mathematics;
using System.ComponentModel;

namespace TalvaBex.View.Cameras
{
    public class PerspectiveCamera : Camera
    {
        private float near = 0.1f;
        private float far = 100.0f;
        /// <summary>
        /// Replaced in the constructor, which sets Fov to 60 degrees.
        /// </summary>
        private float fov = MathF.PI / 2f;
        

        [Description("The near clipping distance.")]
        [Category("Camera (Perspective")]
        public float Near
        {
            get => near;
            set => near = value;
        }

        [Description("The far clipping distance.")]
        [Category("Camera (Perspective")]
        public float Far
        {
            get => far;
            set => far = value;
        }

        public float Fov
        {
            get => MathHelper.RadiansToDegrees(fov);
            set
            {
                // Clamped to 1–90 degrees so the angle stays positive and below 180°, which the
                // projection needs; assigning 120 stores 90.
                var angle = MathHelper.Clamp(value, 1f, 90f);
                fov = MathHelper.DegreesToRadians(angle);
            }
        }
        public PerspectiveCamera(Vector3 position, float aspectRatio) : base(position, aspectRatio)
        {
            Name = "Camera (Perspective)";
            Fov = 60f;
        }

        public override Matrix4 GetProjectionMatrix()
        {
            // Uses the stored radians, not the degree value Fov returns.
            return Matrix4.CreatePerspectiveFieldOfView(fov, AspectRatio, near, far);
        }

        public override Matrix4 GetViewMatrix()
        {
            return Matrix4.LookAt(Position, Position + front, up);
        }
    }
}
