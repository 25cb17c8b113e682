namespace Maestro.CashRegister
{
    /// <summary>
    /// A payment terminal protocol. MainWindow loads the type that config names and stores it in
    /// Instance; the poller talks to the terminal only through it.
    /// </summary>
    public abstract class Configurate
    {
        public static Configurate Instance;

        /// <summary>
        /// Throws ApplicationException when the terminal does not answer.
        /// </summary>
        public abstract void OpenConnection();

        public abstract void CloseConnection();

        /// <summary>
        /// Runs a sale of the amount in cents: true when approved, with the receipt, else false
        /// with the reason.
        /// </summary>
        public abstract bool Sale(long amountInCents, out string text);

        public abstract string GetLastReceipt();

        /// <summary>
        /// Closes the open batch and returns its totals; the next batch starts empty.
        /// </summary>
        public abstract string CloseBatch();

        public abstract string GetBatchReport();

        public abstract string TestConnection();
    }
}
