namespace SxBinary
{
    /// <summary>
    /// The functions that the value fields' calculator offers besides its own
    /// (CalcTextBox.AddFunctions registers every public static method of this class). It declares
    /// none. Edit is a field, so it is never taken for a function (the calculator refuses a
    /// method with an SBinaryEdit parameter).
    /// </summary>
    public static class CalcFunctionType
    {
        /// <summary>
        /// The editor whose data the functions read; MainWindow sets it when it loads.
        /// </summary>
        public static SBinaryEdit Edit;
    }
}
