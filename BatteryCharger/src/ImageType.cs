namespace BatteryCharger
{
    public enum ImageType
    {
        TxDSP,      // Transmit DSP
        RxDSP,      // Receive DSP
        FPGA,       // FPGA
        AuxDSP,     // Auxiliary DSP
        IntercomDSP,// Intercom DSP
        /// <summary>
        /// None is last, so adding a target before it shifts its value.
        /// </summary>
        None        // None
    }
}
