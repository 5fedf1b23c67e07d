namespace CtgStreaming
{
    /// <summary>
    /// A source of CTG curves by id: "FHR" (fetal heart rate, bpm) and "UA" (uterine activity).
    /// </summary>
    public interface ICtgData
    {
        /// <summary>The buffer of the curve, or null for an id the source does not have.</summary>
        ICurveBuffer GetBuffer(string id);
    }
}
