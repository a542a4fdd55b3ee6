namespace BatteryCharger
{
  /// <summary>
  /// Message ids on the wire. The requests built with literal ids (1029, 1053, 1054, 1105, 1189,
  /// 1190) keep those numbers, so none is used here.
  /// </summary>
  public enum MasqueMessageIdValues : ushort
  {
    RequestSerialNumber = 0x0401,
    RequestMicroControllerFirmwareVersion = 0x0402,
    RequestAppExecutingFirmware = 0x0403,
    DownloadSerialNumTxMessage = 0x0404,
    RequestSystemReboot = 0x0410,
    TestStateRequest = 0x0420,
    StartStopTestRequest = 0x0421,
    TestResultRequest = 0x0422,
    DigTestResultsRequest = 0x0423,
    DigBlinkRequest = 0x0424,
    RequestStartImageTransfer = 0x0430,
    SendImageFrame = 0x0431,
    ImageDownloadComplete = 0x0432,
    AppFirmwareProgrammingResponse = 0x0480,
    AppFirmwareIntelHexInfoResponse = 0x0481,
    AppFirmwareProgrammingError = 0x0482,
    BootloaderInstalledResponse = 0x0483,
    RebootSystemResponse = 0x0484,
    DSPFirmwareResponse = 0x0485,
    DSPResetResponse = 0x0486,
    TestStateResponse = 0x0487,
    TestResultsResponse = 0x0488,
    DigBlinkResponse = 0x0489,
    BatteryChargingStatus = 0x048A
  }
}
