/*
 * Holds an ordered list of calibration states that share one matrix size, and converts ADC
 * readings to physical units with a linear coefficient and offset. Add, Remove, MoveUp and
 * MoveDown all end by renumbering, so each state's StateNumber matches its list position. Setting
 * MatrixWidth or MatrixHeight resizes every held state, while the constructor only stores the
 * size. The CalibrationStatus object is created lazily, and its flags read false until it exists.
 * BytesPerValue starts at 4 and is reset to 2 or 4 by scanning the stored values.
 */
using System.Collections.Generic;

namespace TalvaBex.Calibration
{
    public class CalibrationStatesCollection
    {
        /// <summary>
        /// Initial BytesPerValue, kept until DetectBytesPersValuesLength picks 2 or 4.
        /// </summary>
        private const int DefaultBytesPerValueLength = 4;
        private readonly List<CalibrationState> calibrationStates;
        private int matrixWidth = 0;
        private CalibrationStatus calibrationStatus = null;
        private int matrixHeight;
        private string measureUnitName = null;

        public int MatrixWidth
        {
            get => matrixWidth;
            set
            {
                // An unchanged value returns early and the states are not touched; otherwise every
                // held state gets the new width, and MatrixHeight works the same way.
                if (matrixWidth == value) return;
                matrixWidth = value;
                foreach (var calibrationState in calibrationStates)
                {
                    calibrationState.Width = value;
                }
            }
        }
        public bool EnableInBoardCalibration
        {
            get {
                var result = false;
                if (calibrationStatus!= null)
                    result =   calibrationStatus.EnableInBoardCalibration; return result;
            }
            set {
                if (calibrationStatus == null){
                    calibrationStatus = new();
                    
                }
                calibrationStatus.EnableInBoardCalibration = value;
            }
        }

        public bool EnableValueMapping
        {
            get {
                var result = false;
                if (calibrationStatus != null)
                    result = calibrationStatus.EnableValueMapping;
                return result; 
            }
            set {
                if (calibrationStatus == null)
                {
                    calibrationStatus = new();

                }
                calibrationStatus.EnableValueMapping = value;
            }
        }

        public CalibrationStatus CalibrationStatus
        {
            get {
                // If null is assigned through the setter, both flags read false again until the
                // next access recreates the object.
                if (calibrationStatus == null) calibrationStatus = new();
                return calibrationStatus; 
            }
            set { calibrationStatus = value; }
        }

        public int MatrixHeight
        {
            get => matrixHeight;
            set
            {
                if (matrixHeight == value) return;
                matrixHeight = value;
                foreach (var calibrationState in calibrationStates)
                {
                    calibrationState.Heigth = value;
                }
            }
        }

        public string MeasureUnitName
        {
            // A null name reads as an empty string, so callers never get null.
            get { return measureUnitName ?? string.Empty; }
            set { measureUnitName = value; }
        }
        public float MeasureCoefficient { get; set; } = 1.0f;

        public float MeasureOffset { get; set; } = 0;

        public CalibrationStatesCollection(int width = 0, int height = 0)
        {
            calibrationStates = new List<CalibrationState>();
            BytesPerValue = DefaultBytesPerValueLength;
            matrixWidth = width;
            matrixHeight = height;
        }

        /// <summary>
        /// Builds a state of the current matrix size with a default name and a zero reference, but
        /// does not add it; Add must be called to give it a number.
        /// </summary>
        public CalibrationState NewCalibrationState()
        {
            return new(MatrixWidth, MatrixHeight)
            {
                StateName = "NewState",
                AdcReferenceValue = 0
            };
        }
        public void CalculatePhysicalUnitsValues()
        {
            for (var i = 0; i < calibrationStates.Count; i++)
            {
                var state = calibrationStates[i];
                // Linear map: with coefficient 0.5, offset 10 and reference 200, PhysicalValue
                // becomes 110.
                state.PhysicalValue = MeasureOffset + MeasureCoefficient * state.AdcReferenceValue;
            }
        }

        public int BytesPerValue { get; set; }
        /// <summary>
        /// Returns 4 when any state's AdcReferenceValue, or any cell of its Width × Heigth matrix,
        /// is at least 0xFFFF (65535), otherwise 2, and stores the result in BytesPerValue. An
        /// empty collection gives 2. For example, one reference of 70000 gives 4, while all values
        /// at or below 65534 give 2.
        /// </summary>
        public int DetectBytesPersValuesLength()
        {
            var bytesPerValue = 2;
            foreach (var state in calibrationStates)
            {
                if (state.AdcReferenceValue >= 0x0000FFFF)
                {
                    bytesPerValue = 4;
                    break;
                }
                for (int i = 0; i < state.Width; i++)
                {
                    for (int j = 0; j < state.Heigth; j++)
                    {
                        if (state[j, i] >= 0x0000FFFF)
                        {
                            bytesPerValue = 4;
                            break;
                        }
                    }
                }
            }
            BytesPerValue = bytesPerValue;
            return bytesPerValue;
        }
        public void Clear()
        {
            calibrationStates.Clear();
        }
        public void Add(CalibrationState calibrationState)
        {
            // Null is ignored. The same object can be added twice, and it then keeps the number of
            // its later position.
            if (calibrationState == null) return;
            calibrationStates.Add(calibrationState);
            UpdateItemNumbers();
        }

        public void Remove(CalibrationState calibrationState)
        {
            if (calibrationState == null) return;
            // Removes only the first occurrence, after which the remaining states are renumbered
            // from 0.
            calibrationStates.Remove(calibrationState);
            UpdateItemNumbers();
        }
        public void MoveUp(CalibrationState calibrationState)
        {
            if (calibrationState == null) return;
            var index = calibrationStates.IndexOf(calibrationState);
            // The first item (index 0) stays in place, as does a state that is not in the list,
            // for which IndexOf gives -1.
            if (index > 0)
            {
                calibrationStates.RemoveAt(index);
                calibrationStates.Insert(index - 1, calibrationState);
            }
            UpdateItemNumbers();
        }

        public void MoveDown(CalibrationState calibrationState)
        {
            if (calibrationState == null) return;
            var index = calibrationStates.IndexOf(calibrationState);
            // The last item stays in place; any other item swaps places with its successor.
            if (index < calibrationStates.Count - 1)
            {
                calibrationStates.RemoveAt(index);
                calibrationStates.Insert(index + 1, calibrationState);
            }
            UpdateItemNumbers();
        }

        /// <summary>
        /// Keeps StateNumber equal to the zero-based list position. For example, after MoveUp on
        /// the state at index 2 it gets 1 and the state it displaced gets 2.
        /// </summary>
        private void UpdateItemNumbers()
        {
            for (var i = 0; i < calibrationStates.Count; i++)
            {
                calibrationStates[i].StateNumber = i;
            }
        }
        public List<CalibrationState> ToList()
        {
            // Returns the live internal list, not a copy, so changes made through it skip the null
            // checks and the renumbering.
            return calibrationStates;
        }

        public int Count
        {
            get { return calibrationStates.Count; }
        }

        public CalibrationState this[int index]
        {
            get { return this.calibrationStates[index]; }
        }
        
        /// <summary>
        /// The getter builds a new list on each call, so editing that list does not change the
        /// states.
        /// </summary>
        public List<uint> AdcReferenceValues
        {
            get
            {
                var resultValues = new List<uint>();
                foreach (var calibrationState in calibrationStates)
                {
                    resultValues.Add(calibrationState.AdcReferenceValue);
                }
                return resultValues;
            }
            set
            {
                // Replaces every state with a new one of the current matrix size, numbered from 0
                // in list order; a null list leaves the collection empty.
                calibrationStates.Clear();
                if (value == null) return;
                for (var i = 0; i < value.Count; i++)
                {
                    var newState = new CalibrationState(matrixWidth, matrixHeight)
                    {
                        AdcReferenceValue = value[i],
                        StateNumber = i
                    };
                    calibrationStates.Add(newState);
                }
            }
        }

        public double ConvertToMeasuringUnit(double adcValue)
        {
            // Same linear map as CalculatePhysicalUnitsValues, in double precision: with
            // coefficient 2 and offset 1, 1000 becomes 2001.
            return MeasureCoefficient * adcValue + MeasureOffset;
        }

    }

    /// <summary>
    /// Plain holder for the two flags that CalibrationStatesCollection reads and writes.
    /// </summary>
    public class CalibrationStatus
    {
        public bool EnableInBoardCalibration { get; set; }
        public bool EnableValueMapping { get; set; }
    }
}
