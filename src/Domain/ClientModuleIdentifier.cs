namespace CloudConnector.Domain {
    /// <summary>
    /// The client modules; each name is also the module's folder and exe name.
    /// </summary>
    public enum ClientModuleIdentifier {
        Scheduler,
        QuataRenY,
        CloudConnector,
        CloudPaymentTerminalManager
    }
}
