// Stand-in for the payment terminal and its protocol driver (a device, not rebuilt here).
// App.config names it for both protocol entries, EMV Lumo and Point. It keeps its state in
// memory: approves each sale and numbers it, builds the receipt from the sale, sums the open
// batch, closes it and starts a new one, and answers the connection test.
using System;
using System.Globalization;

namespace Maestro.CashRegister.Stubs
{
    public class PaymentTerminalStandIn : Configurate
    {
        /// <summary>
        /// On by default; only a test's own call turns it off, so that opening fails.
        /// </summary>
        public static bool Answers = true;

        private bool connected;
        private int saleNumber;
        private int batchNumber = 1;
        private int batchCount;
        private long batchAmount;
        private string lastReceipt = "Ei tapahtumia";

        public override void OpenConnection()
        {
            if (!Answers)
                throw new ApplicationException("Maksupääte ei vastaa");
            connected = true;
        }

        public override void CloseConnection()
        {
            connected = false;
        }

        public override bool Sale(long amountInCents, out string text)
        {
            saleNumber++;
            batchCount++;
            batchAmount += amountInCents;
            lastReceipt = text = "Tapahtuma " + saleNumber + ", erä " + batchNumber + "\nVeloitus " + Euros(amountInCents) + "\nHYVÄKSYTTY";
            return true;
        }

        public override string GetLastReceipt()
        {
            return lastReceipt;
        }

        public override string CloseBatch()
        {
            string totals = "Erä " + batchNumber + " lukittu\n" + Totals();
            batchNumber++;
            batchCount = 0;
            batchAmount = 0;
            return totals;
        }

        public override string GetBatchReport()
        {
            return "Erä " + batchNumber + " avoinna\n" + Totals();
        }

        public override string TestConnection()
        {
            return connected ? "Yhteys maksupäätteeseen kunnossa" : "Ei yhteyttä maksupäätteeseen";
        }

        private string Totals()
        {
            return "Tapahtumia " + batchCount + ", yhteensä " + Euros(batchAmount);
        }

        private static string Euros(long cents)
        {
            return (cents / 100m).ToString("F2", CultureInfo.GetCultureInfo("fi-FI")) + " EUR";
        }
    }
}
