/*
 * Declares the enumerations shared under this namespace: a long list of measurement kinds, a
 * read/write choice, statistic selectors, a three-way result code, and message codes for S21 mask
 * and PRBS checks.
 */
namespace TORVAVIK
{
    /// <summary>
    /// Only the first member has an explicit value, so the others take consecutive integers from 0
    /// in declaration order. Code that stores, casts or indexes by these values depends on that
    /// order, and inserting or reordering a member shifts every later value. For example,
    /// BaseMeasurement is 1 and maskHitRatio is 110.
    /// </summary>
    public enum E_MEAS
    {
        TopMeasurement = 0,
        BaseMeasurement,
        MinMeasurment,
        MaxMeasurment,
        RiseTimeEye,
        FallTimeEye,
        RiseTimeEyeStartX,
        RiseTimeEyeEndX,
        FallTimeEyeStartX,
        FallTimeEyeEndX,
        PeakToPeak,
        EyeAmplitude,
        EyeHeight,
        EyeHeightTop,
        EyeHeightBase,
        EyeWidth,
        JitterP2P,
        JitterStartX,
        JitterEndX,
        CrossingY,
        CrossingX,
        PointsPerUI,
        FailingPointsCount,
        MaskMargin,
        RJppByBER,
        DJ,
        RJrms,
        RJrmsMinIntrinsic,
        TotalJitterByBER,
        OneLevel,
        ZeroLevel,
        VoltageAmplitude,
        RiseTimePattern,
        FallTimePattern,
        PreEmphasisHeight,
        PreEmphasisHeightDB,
        PreEmphasisWidth,
        DeEmphasisHeight,
        DeEmphasisHeightDB,
        DeEmphasisWidth,
        Oma,
        OmaDBm,
        Aop,
        AopDBm,
        tdec,
        ExtinctionRatio,
        TotalJitterJ2,
        TotalJitterJ4,
        TotalJitterJ9,
        DN,
        RNrms,
        RNpp,
        TotalNoiseByBER,
        EyeHeightByBER,
        SNR,
        JitterRms,
        EyeWidthByBER,
        VerticalEyeClosure,
        ThreeLevel,
        TwoLevel,
        Pam4_AVupp,
        Pam4_AVmid,
        Pam4_AVlow,
        Pam4_Vupp,
        Pam4_Vmid,
        Pam4_Vlow,
        Pam4_Hupp,
        Pam4_Hmid,
        Pam4_Hlow,
        Pam4_VuppBER,
        Pam4_VmidBER,
        Pam4_VlowBER,
        Pam4_HuppBER,
        Pam4_HmidBER,
        Pam4_HlowBER,
        Pam4_Vupp_Top,
        Pam4_Vmid_Top,
        Pam4_Vlow_Top,
        Pam4_Hupp_StartX,
        Pam4_Hmid_StartX,
        Pam4_Hlow_StartX,
        Pam4_Vupp_Base,
        Pam4_Vmid_Base,
        Pam4_Vlow_Base,
        Pam4_Hupp_EndX,
        Pam4_Hmid_EndX,
        Pam4_Hlow_EndX,
        VMA,
        VMAOneStart,
        VMAOneEnd,
        VMAZeroStart,
        VMAZeroEnd,
        EdgeWidthP,
        EdgeWidthPrms,
        EdgeWidth,
        EdgeWidthrms,
        debugber,
        OneStd,
        ZeroStd,
        PRBSValidation,
        dbLossAtNyquist,
        S21Mask,
        ThreeDbPointHz,
        TotalHarmonicDistortion,
        TimeDelayIQX,
        TimeDifferenceIQX,
        TimeDelayIQY,
        TimeDifferenceIQY,
        TimeDelayChanXY,
        TimeDifferenceChanXY,
        maskHitRatio
    };
    public enum Operation
    {
        Read,
        Write,
    }
    /// <summary>
    /// Latest is 0, so a default-initialized StatisticResult selects it.
    /// </summary>
    public enum StatisticResult
    {
        Latest,
        Average,
        Min,
        Max,
        StandardDeviation,
    }
    /// <summary>
    /// MPUSB_FAIL is 0, so a default or unset MPResult reads as failure, while the two success
    /// members are 1 and 2.
    /// </summary>
    public enum MPResult
    {
        MPUSB_FAIL,
        MPUSB_SUCCESS,
        MPUSB_SUCCESS_LESS_DATA,
    }
    /// <summary>
    /// This enum is internal, unlike the others, so it is visible only within its assembly, and
    /// Pass is its default value.
    /// </summary>
    internal enum s21MaskMsg
    {
        Pass,
        Fail_For_Total_Number_Of_Points
    }
    /// <summary>
    /// Valid_PRBS is 0, so a default-initialized value reports a valid sequence, and the other
    /// three members are 1 to 3.
    /// </summary>
    public enum prbsValidationMsg
    {
        Valid_PRBS,
        Inverted_Polarity_PRBS,
        Backward_PRBS,
        Invalid_PRBS
    }
}
