// Stand-in for the missing GalteLio library: only the members this program calls.
namespace GalteLio.Parameter
{
    /// <summary>
    /// Parameters of the sweep analyzer and of the stimuli it is shown with. The members are numbered in the order
    /// below; the parameter displays split them at StaticFDv. The trace display's names, MinimumAmplitude and
    /// MaximumAmplitude are other names for the values of the analyzer (aliases); Enum.GetValues lists an alias as a further copy of its value.
    /// </summary>
    public enum EnSweepAnalyzerParameter
    {
        // Amplitude, time, slope and area of each sweep inside a region of interest (the members below the
        // ratios, drawn as triangles).
        [ParameterDescription("Min", "µV", "Voltage")]
        VoltageMin = 0,
        [ParameterDescription("Max", "µV", "Voltage")]
        VoltageMax = 1,
        [ParameterDescription("Peak-Peak Amplitude", "µV", "Voltage")]
        PeakAmplitude = 2,
        [ParameterDescription("T min", "µs", "Time")]
        TimeToVoltageMin = 3,
        [ParameterDescription("T max", "µs", "Time")]
        TimeToVoltageMax = 4,
        [ParameterDescription("Slope", "µV/s", "VoltagePerTime")]
        Slope = 5,
        [ParameterDescription("Slope 10%-90%", "µV/s", "VoltagePerTime")]
        Slope1090 = 6,
        [ParameterDescription("Slope 20%-80%", "µV/s", "VoltagePerTime")]
        Slope2080 = 7,
        [ParameterDescription("Slope 30%-70%", "µV/s", "VoltagePerTime")]
        Slope3070 = 8,
        [ParameterDescription("Area", "µV·s", "VoltageMultipleTime")]
        Area = 9,

        // The same, in relation to the raster (drawn as ellipses, from VoltageMinInRelationToRaster on).
        [ParameterDescription("Ratio Min", "", "Dimensionless")]
        VoltageMinInRelationToRaster = 10,
        [ParameterDescription("Ratio Max", "", "Dimensionless")]
        VoltageMaxInRelationToRaster = 11,
        [ParameterDescription("Ratio Peak-Peak Amplitude", "", "Dimensionless")]
        PeakAmplitudeInRelationToRaster = 12,
        [ParameterDescription("Ratio T min", "", "Dimensionless")]
        TimeToVoltageMinInRelationToRaster = 13,
        [ParameterDescription("Ratio T max", "", "Dimensionless")]
        TimeToVoltageMaxInRelationToRaster = 14,
        [ParameterDescription("Ratio Slope", "", "Dimensionless")]
        SlopeInRelationToRaster = 15,
        [ParameterDescription("Ratio Slope 10%-90%", "", "Dimensionless")]
        Slope1090InRelationToRaster = 16,
        [ParameterDescription("Ratio Slope 20%-80%", "", "Dimensionless")]
        Slope2080InRelationToRaster = 17,
        [ParameterDescription("Ratio Slope 30%-70%", "", "Dimensionless")]
        Slope3070InRelationToRaster = 18,
        [ParameterDescription("Ratio Area", "", "Dimensionless")]
        AreaInRelationToRaster = 19,

        // The names the parameter trace display uses for the same twenty values, slot by slot (aliases).
        V_100_1 = VoltageMin,
        V_Delta = VoltageMax,
        V_10_90 = PeakAmplitude,
        TDelta = TimeToVoltageMin,
        THalfAmplitude = TimeToVoltageMax,
        DvDtMax = Slope,
        DvDtMin = Slope1090,
        DvDtMaxDiv100 = Slope2080,
        DvDtMinDiv100 = Slope3070,
        DvDtMaxDivDelta = Area,
        StaticFDv = VoltageMinInRelationToRaster,
        VAt010TBefore07Max = VoltageMaxInRelationToRaster,
        DynamicFDv = PeakAmplitudeInRelationToRaster,
        DynamicFDvEltasSarus = TimeToVoltageMinInRelationToRaster,
        SMinus = SlopeInRelationToRaster,
        SPlus = Slope1090InRelationToRaster,
        FExp = Slope2080InRelationToRaster,
        SDiff = Slope3070InRelationToRaster,
        ShDiff = AreaInRelationToRaster,

        // Stimulus settings (scan, ramp, transmit).
        [ParameterDescription("Start Offset", "µV", "Voltage")]
        StartOffset = 39,
        [ParameterDescription("End Offset", "µV", "Voltage")]
        EndOffset = 40,
        [ParameterDescription("Step Size", "µV", "Voltage")]
        StepSize = 41,
        [ParameterDescription("Pause", "µs", "Time")]
        Pause = 42,
        [ParameterDescription("Stimulus", "µs", "Time")]
        Stimulus = 43,
        [ParameterDescription("Scan Speed", "µV/s", "VoltagePerTime")]
        ScanSpeed = 44,
        [ParameterDescription("Ramp Offset 1", "µV/s", "VoltagePerTime")]
        RampOffset1 = 45,
        [ParameterDescription("Ramp Offset 2", "µV/s", "VoltagePerTime")]
        RampOffset2 = 46,
        [ParameterDescription("Ramp Slew", "µV/s", "VoltagePerTime")]
        RampSlew = 47,
        [ParameterDescription("Gain", "", "Dimensionless")]
        Gain = 48,
        [ParameterDescription("Channel", "", "Dimensionless")]
        Channel = 49,
        [ParameterDescription("Impedance Electrode", "", "Dimensionless")]
        ImpedanceElectrode = 50,
        [ParameterDescription("Transmit Control", "", "Dimensionless")]
        TransmitControl = 51,
        [ParameterDescription("Transmit Baseline", "", "Dimensionless")]
        TransmitBaseline = 52,
        [ParameterDescription("Transmit Polarity 1", "", "Dimensionless")]
        TransmitPolarity1 = 53,
        [ParameterDescription("Transmit Polarity 2", "", "Dimensionless")]
        TransmitPolarity2 = 54,
        [ParameterDescription("Transmit Connection 1", "", "Dimensionless")]
        TransmitConnection1 = 55,
        [ParameterDescription("Transmit Connection 2", "", "Dimensionless")]
        TransmitConnection2 = 56,

        // Stimulus settings (sine, triangle, audio).
        [ParameterDescription("Amplitude Offset", "µV", "Voltage")]
        AmplitudeOffset = 57,
        [ParameterDescription("Sine Amplitude", "µV", "Voltage")]
        SinAmplitude = 58,
        [ParameterDescription("Triangle Amplitude", "µV", "Voltage")]
        TriangleAmplitude = 59,
        [ParameterDescription("Triangle Start Time", "µs", "Time")]
        TriangleStartTime = 60,
        [ParameterDescription("Triangle End Time", "µs", "Time")]
        TriangleEndTime = 61,
        [ParameterDescription("Triangle Start Slope", "µV/s", "VoltagePerTime")]
        TriangleStartSlope = 62,
        [ParameterDescription("Triangle Acceleration", "µV/s", "VoltagePerTime")]
        TriangleAcceleration = 63,
        [ParameterDescription("Triangle End Slope", "µV/s", "VoltagePerTime")]
        TriangleEndSlope = 64,
        [ParameterDescription("Triangle Deceleration", "µV/s", "VoltagePerTime")]
        TriangleDeceleration = 65,
        [ParameterDescription("Audio Amplitude", "µV·s", "VoltageMultipleTime")]
        AudioAmplitude = 66,
        [ParameterDescription("Sine Duty Cycle", "", "Dimensionless")]
        SinDutyCycle = 67,
        [ParameterDescription("Sine Oversampling", "", "Dimensionless")]
        SinOverSampling = 68,
        [ParameterDescription("Sine Phase", "", "Dimensionless")]
        SinPhase = 69,
        [ParameterDescription("Sine Correction Type", "", "Dimensionless")]
        SinSineCorrectionType = 70,
        [ParameterDescription("Triangle Absolute Slope Limit", "", "Dimensionless")]
        TriangleAbsoluteSlopeLimit = 71,
        [ParameterDescription("Triangle Number Of Segments", "", "Dimensionless")]
        TriangleNumberOfSegments = 72,
        [ParameterDescription("Calibration Mode", "", "Dimensionless")]
        CalibrationMode = 73,
        [ParameterDescription("Trigger Type", "", "Dimensionless")]
        TriggerType = 74,
        [ParameterDescription("Diagonal", "", "Dimensionless")]
        Diagonal = 75,
        [ParameterDescription("Shape", "", "Dimensionless")]
        Shape = 76,

        MinimumAmplitude = VoltageMin,
        MaximumAmplitude = VoltageMax
    }
}
