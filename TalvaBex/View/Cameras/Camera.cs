/*
 * Base camera holding a position and orthonormal front, right and up vectors derived from yaw and
 * pitch angles. Angles are stored in radians but read and written in degrees through properties
 * whose setters rebuild the vectors, so every turn helper works by assigning these properties.
 * Subclasses supply the projection and view matrices, using the protected vectors and aspect
 * ratio.
 */
using OpenTK.Mathematics;

namespace TalvaBex.View.Cameras
{
    public abstract class Camera
    {
        /// <summary>
        /// The three initial vectors match what UpdateVectors gives for the starting yaw and zero
        /// pitch, so the camera is consistent before any angle is set.
        /// </summary>
        protected Vector3 front = -Vector3.UnitZ;

        protected Vector3 up = Vector3.UnitY;

        protected Vector3 right = Vector3.UnitX;

        private float pitch;

        /// <summary>
        /// Starts at -90° in radians; with pitch 0 this gives front (0, 0, -1) the first time the
        /// vectors are rebuilt.
        /// </summary>
        private float yaw = -MathF.PI / 2;

        private float roll;

        /// <summary>
        /// Scale factors for pointer turning, look movement and keyboard rotation; all start at 1.
        /// </summary>
        private float cameraMoveSensivity = 1.0f;
        private float cameraLookSpeed = 1.0f;
        private float cameraHorizontalRotationSensivity = 1.0f;
        private float cameraVerticalRotationSensivity = 1.0f;

        public Vector3 Front => front;

        public Vector3 Backward => -front;

        public Vector3 Right => right;

        public Vector3 Left => -right;

        public Vector3 Up => up;

        public Vector3 Down => -up;

        public Vector3 Position { get; set; }

        /// <summary>
        /// Write-only to callers; subclasses read it when building a projection.
        /// </summary>
        public float AspectRatio { protected get; set; }

        public float Pitch
        {
            get => MathHelper.RadiansToDegrees(pitch);
            set
            {
                // Clamped in degrees before conversion, so assigning 95 stores 89 and reading
                // Pitch back returns 89.
                var angle = MathHelper.Clamp(value, -89f, 89f);
                pitch = MathHelper.DegreesToRadians(angle);
                UpdateVectors();
            }
        }

        public float Yaw
        {
            get => MathHelper.RadiansToDegrees(yaw);
            set
            {
                // Yaw is not clamped or wrapped; any angle is accepted.
                yaw = MathHelper.DegreesToRadians(value);
                UpdateVectors();
            }
        }

        public float Roll
        {
            get => MathHelper.RadiansToDegrees(roll);
            set
            {
                roll = MathHelper.DegreesToRadians(value);
                UpdateVectors();
            }
        }

        public float CameraMoveSensivity
        {
            get => cameraMoveSensivity;
            set => cameraMoveSensivity = value;
        }

        public float CameraLookSpeed
        {
            get => cameraLookSpeed;
            set => cameraLookSpeed = value;
        }

        public float CameraHorizontalRotationSensivity
        {
            get => cameraHorizontalRotationSensivity;
            set => cameraHorizontalRotationSensivity = value;
        }

        public float CameraVerticallRotationSensivity
        {
            get => cameraVerticalRotationSensivity;
            set => cameraVerticalRotationSensivity = value;
        }

        public string Name { get; set; }

        public Camera(Vector3 position, float aspectRatio)
        {
            Name = "Camera";
            Position = position;
            AspectRatio = aspectRatio;
        }

        /// <summary>
        /// Object space movement
        /// </summary>
        /// <param name="direction">Direction of movement</param>
        /// <param name="amount">Amount of movement along direction</param>
        public void Move(Vector3 direction, float amount)
        {
            // Direction is not normalized, so the distance moved is amount times the direction's
            // length.
            Position += direction * amount;
        }

        public void LookRealTime(Vector3 direction, float time)
        {
            // Moves the position, not the orientation: distance is direction length times look
            // speed times time.
            Position += direction * cameraLookSpeed * time;
        }

        public void MoveRealTime(float deltaX, float deltaY)
        {
            // Turns the camera from pointer deltas scaled by move sensitivity; a positive deltaY
            // lowers pitch. Each assignment rebuilds the vectors and pitch is clamped afterwards,
            // e.g. pitch 88 with deltaY -5 gives 89.
            Yaw += deltaX * cameraMoveSensivity;
            Pitch -= deltaY * cameraMoveSensivity;
        }

        /// <summary>
        /// Vertical rotation uses the vertical rotation sensitivity.
        /// </summary>
        public void RotateRealTimeY(float time, bool rotateClockwise)
        {
            float rotation = time * cameraVerticalRotationSensivity;

            if (rotateClockwise)
                Pitch += rotation;
            else
                Pitch -= rotation;
        }

        public void RotateRealTimeX(float time, bool rotateClockwise)
        {
            // Adds or subtracts time times horizontal sensitivity in degrees of yaw; e.g. time 0.5
            // with sensitivity 2 turns 1 degree.
            float rotation = time * cameraHorizontalRotationSensivity;

            if (rotateClockwise)
                Yaw += rotation;
            else
                Yaw -= rotation;
        }
        public void RotateRealTimeZ(float time, bool rotateClockwise)
        {
            // Also scaled by the horizontal rotation sensitivity.
            float rotation = time * cameraHorizontalRotationSensivity;

            if (rotateClockwise)
                Roll += rotation;
            else
                Roll -= rotation;
        }

        public Matrix4 GetViewMatrix(Vector3 target)
        {
            // Aims at an explicit target using the up vector derived from the current angles.
            return Matrix4.LookAt(Position, target, up);
        }
        public Matrix4 GetViewMatrix(Vector3 target, Vector3 upVector)
        {
            return Matrix4.LookAt(Position, target, upVector);
        }

        public abstract Matrix4 GetViewMatrix();

        public abstract Matrix4 GetProjectionMatrix();

        /// <summary>
        /// Pitch is applied as elevation towards world Y, the up axis, while yaw turns in the X-Z
        /// plane; pitch stays within ±89°, so front never lines up with Y and right stays defined.
        /// </summary>
        private void UpdateVectors()
        {
            // Spherical direction: with pitch 0 and yaw 0, front is (1, 0, 0); with yaw -90° it is
            // (0, 0, -1).
            this.front.X = (float)(Math.Cos(this.pitch) * Math.Cos(this.yaw));
            this.front.Y = (float)Math.Sin(this.pitch);
            this.front.Z = (float)(Math.Cos(this.pitch) * Math.Sin(this.yaw));

            this.front  = Vector3.Normalize(front);

            // Crossing with world Y keeps right horizontal; up is then rebuilt perpendicular to
            // both, e.g. front (0, 0, -1) gives right (1, 0, 0) and up (0, 1, 0).
            this.right  = Vector3.Normalize(Vector3.Cross(front, Vector3.UnitY) );
            this.up     = Vector3.Normalize(Vector3.Cross(right, front));
        }
    }
}
