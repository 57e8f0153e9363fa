/*
 * Holds one frame as a width-by-height grid of 16-bit samples. Set fills the grid from a flat
 * array, mapping each cell through the session's frame configuration.
 */
using OpenTK.Graphics.OpenGL;
using TalvaBex.DeviceSession;
using TalvaBex.Settings;
using TalvaBex.View.Shaders;

namespace TalvaBex.View
{
    public class DataMatrix
    {
        DeviceSession.SessionInfo SessionInfo;

        int Width { get; set; }
        int Height { get; set; }
        public ushort[,] Data { get; private set; }

        public DataMatrix(SessionInfo sessionInfo, int width, int height)
        {
            Width = width;
            Height = height;
            SessionInfo = sessionInfo;

            Data = new ushort[Width, Height];
        }

        /// <summary>
        /// Cells whose id is -1 or past the end of values get 0, so a short input zeroes the
        /// remaining cells instead of throwing.
        /// </summary>
        public void Set(ushort[] values)
        {
            for (int x = 0; x < Width; x++)
            {
                for (int y = 0; y < Height; y++)
                {
                    int id = GetId(x, y);

                    if (id == -1 || values.Length <= id)
                        Data[x, y] = 0;
                    else
                        Data[x, y] = values[id];
                }
            }
        }

        /// <summary>
        /// Reads the two coordinates stored for cell (i, j) in FrameConfig.PCM and flattens them as
        /// idY * MatrixHeight + idX. For example, idX 3 and idY 2 with MatrixHeight 10 give 23. Any
        /// exception during the lookup leaves the result at -1.
        /// </summary>
        private int GetId(int i, int j)
        {
            int id = -1;
            try
            {
                var idX = SessionInfo.FrameConfig.PCM[i, j, 0];
                var idY = SessionInfo.FrameConfig.PCM[i, j, 1];

                id = (int)(idY * SessionInfo.MatrixHeight + idX);
            }
            catch { }
            return id;
        }
    }
}
