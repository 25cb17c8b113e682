namespace Maestro.CashRegister
{
    public enum ProtocolTypes
    {
        EMVLUMO,
        POINT
    }

    public static class GlobalVariables
    {
        /// <summary>
        /// The protocol picked from config at start; it decides the tray menu.
        /// </summary>
        public static ProtocolTypes ProtocolType;
    }
}
