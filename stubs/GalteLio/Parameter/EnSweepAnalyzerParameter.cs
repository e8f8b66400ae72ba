// Stand-in for the missing GalteLio library: only the members this program calls.
namespace GalteLio.Parameter
{
    /// <summary>
    /// Parameters of the sweep analyzer and of the stimuli it is shown with. The members are numbered in the order
    /// below; the parameter displays split them at StaticFDv. MinimumAmplitude and MaximumAmplitude are other names
    /// for VoltageMin and VoltageMax (aliases); Enum.GetValues lists an alias as a further copy of its value.
    /// </summary>
    public enum EnSweepAnalyzerParameter
    {
        // Sweep shape parameters drawn as triangles (the members below StaticFDv).
        [ParameterDescription("V 100-1", "µV", "Voltage")]
        V_100_1 = 0,
        [ParameterDescription("V Delta", "µV", "Voltage")]
        V_Delta = 1,
        [ParameterDescription("V 10-90", "µV", "Voltage")]
        V_10_90 = 2,
        [ParameterDescription("T Delta", "µs", "Time")]
        TDelta = 3,
        [ParameterDescription("T Half Amplitude", "µs", "Time")]
        THalfAmplitude = 4,
        [ParameterDescription("dV/dt max", "µV/s", "VoltagePerTime")]
        DvDtMax = 5,
        [ParameterDescription("dV/dt min", "µV/s", "VoltagePerTime")]
        DvDtMin = 6,
        [ParameterDescription("dV/dt max / 100", "µV/s", "VoltagePerTime")]
        DvDtMaxDiv100 = 7,
        [ParameterDescription("dV/dt min / 100", "µV/s", "VoltagePerTime")]
        DvDtMinDiv100 = 8,
        [ParameterDescription("dV/dt max / Delta", "µV·s", "VoltageMultipleTime")]
        DvDtMaxDivDelta = 9,

        // Sweep shape parameters drawn as ellipses (StaticFDv and the members after it up to ShDiff).
        [ParameterDescription("Static FDv", "", "Dimensionless")]
        StaticFDv = 10,
        [ParameterDescription("V at 0.10 T before 0.7 max", "", "Dimensionless")]
        VAt010TBefore07Max = 11,
        [ParameterDescription("Dynamic FDv", "", "Dimensionless")]
        DynamicFDv = 12,
        [ParameterDescription("Dynamic FDv (Eltas-Sarus)", "", "Dimensionless")]
        DynamicFDvEltasSarus = 13,
        [ParameterDescription("Area", "µV·s", "VoltageMultipleTime")]
        Area = 14,
        [ParameterDescription("S-", "", "Dimensionless")]
        SMinus = 15,
        [ParameterDescription("S+", "", "Dimensionless")]
        SPlus = 16,
        [ParameterDescription("F exp", "", "Dimensionless")]
        FExp = 17,
        [ParameterDescription("S diff", "", "Dimensionless")]
        SDiff = 18,
        [ParameterDescription("Sh diff", "", "Dimensionless")]
        ShDiff = 19,

        // Amplitude, time and slope of each sweep inside a region of interest.
        [ParameterDescription("Min", "µV", "Voltage")]
        VoltageMin = 20,
        [ParameterDescription("Max", "µV", "Voltage")]
        VoltageMax = 21,
        [ParameterDescription("Peak-Peak Amplitude", "µV", "Voltage")]
        PeakAmplitude = 22,
        [ParameterDescription("T min", "µs", "Time")]
        TimeToVoltageMin = 23,
        [ParameterDescription("T max", "µs", "Time")]
        TimeToVoltageMax = 24,
        [ParameterDescription("Slope", "µV/s", "VoltagePerTime")]
        Slope = 25,
        [ParameterDescription("Slope 10%-90%", "µV/s", "VoltagePerTime")]
        Slope1090 = 26,
        [ParameterDescription("Slope 20%-80%", "µV/s", "VoltagePerTime")]
        Slope2080 = 27,
        [ParameterDescription("Slope 30%-70%", "µV/s", "VoltagePerTime")]
        Slope3070 = 28,

        // The same, in relation to the raster.
        [ParameterDescription("Ratio Min", "", "Dimensionless")]
        VoltageMinInRelationToRaster = 29,
        [ParameterDescription("Ratio Max", "", "Dimensionless")]
        VoltageMaxInRelationToRaster = 30,
        [ParameterDescription("Ratio Peak-Peak Amplitude", "", "Dimensionless")]
        PeakAmplitudeInRelationToRaster = 31,
        [ParameterDescription("Ratio T min", "", "Dimensionless")]
        TimeToVoltageMinInRelationToRaster = 32,
        [ParameterDescription("Ratio T max", "", "Dimensionless")]
        TimeToVoltageMaxInRelationToRaster = 33,
        [ParameterDescription("Ratio Slope", "", "Dimensionless")]
        SlopeInRelationToRaster = 34,
        [ParameterDescription("Ratio Slope 10%-90%", "", "Dimensionless")]
        Slope1090InRelationToRaster = 35,
        [ParameterDescription("Ratio Slope 20%-80%", "", "Dimensionless")]
        Slope2080InRelationToRaster = 36,
        [ParameterDescription("Ratio Slope 30%-70%", "", "Dimensionless")]
        Slope3070InRelationToRaster = 37,
        [ParameterDescription("Ratio Area", "", "Dimensionless")]
        AreaInRelationToRaster = 38,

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
