using System;
using System.Globalization;
using Microsoft.Win32;
using OutlookAddIn.BuyNow;

namespace Ellelin.ClientStorage
{
    public enum ProductState
    {
        /// <summary>Not bought, inside the trial.</summary>
        NotRegistered,
        /// <summary>The trial is over.</summary>
        FullTrial
    }

    /// <summary>
    /// The trial's state. The first use is recorded in the current user's registry the first time it
    /// is needed, and the trial ends TrialDays later.
    /// </summary>
    public class DataStore
    {
        private const string KeyName = @"Software\Ellelin\ClientStorage";
        private const string FirstUseName = "FirstUse";
        private const int TrialDays = 30;

        public ProductState GetProductState
        {
            get { return DaysLeft > 0 ? ProductState.NotRegistered : ProductState.FullTrial; }
        }

        public void DataStoreFactory(BuyNowForm buyNowForm)
        {
            int daysLeft = DaysLeft;
            buyNowForm.Message = daysLeft > 0 ? "Days left in your trial: " + daysLeft + "." : "Your trial has ended.";
        }

        private int DaysLeft
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName))
                {
                    string firstUse = key.GetValue(FirstUseName) as string;
                    if (firstUse == null)
                    {
                        firstUse = DateTime.Now.ToString("o", CultureInfo.InvariantCulture);
                        key.SetValue(FirstUseName, firstUse);
                    }
                    TimeSpan used = DateTime.Now - DateTime.Parse(firstUse, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                    return TrialDays - (int)used.TotalDays;
                }
            }
        }
    }
}
