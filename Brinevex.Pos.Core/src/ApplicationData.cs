using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using System;
using System.IO;
using System.Windows;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// The program's settings, kept in ApplicationData.xml in the user's local application data
    /// directory. Instance reads the file once; Save writes it back.
    /// </summary>
    public class ApplicationData
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<ApplicationData>();

        private static ApplicationData instance;

        public static ApplicationData Instance => instance ?? (instance = Load());

        private static string FilePath => Path.Combine(GetLocalApplicationDataDirectory(), "ApplicationData.xml");

        /// <summary>
        /// An unreadable file gives the default settings.
        /// </summary>
        private static ApplicationData Load()
        {
            if (File.Exists(FilePath))
            {
                try
                {
                    return Serializer.FromFile<ApplicationData>(FilePath);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }

            return new ApplicationData();
        }

        public static string GetLocalApplicationDataDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Brinevex");
        }

        public void Save()
        {
            Directory.CreateDirectory(GetLocalApplicationDataDirectory());
            Serializer.ToFile(FilePath, this);
        }

        /// <summary>
        /// The directory of the program's files.
        /// </summary>
        public string RootDirectory => AppDomain.CurrentDomain.BaseDirectory;

        public string Language { get; set; } = "en";

        public FlowDirection FlowDirection => TranslationService.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

        public ColorScheme ColorScheme { get; set; }

        public MainWindowLayout Layout { get; set; }

        public decimal Scale { get; set; } = 1;

        public bool FullScreen { get; set; }

        public bool IsTouchScreen { get; set; }

        public bool IsVirtualKeyboardEnabled { get; set; }

        public bool UseNumericKeyboardInLoginScreen { get; set; }

        public bool PlaySound { get; set; }

        public SoundOptions SoundOptions { get; set; } = new SoundOptions();

        public ButtonBarConfig ButtonBarConfig { get; set; } = new ButtonBarConfig();

        public bool IsSingleUser { get; set; }

        public bool IsUsingFloorPlans { get; set; }

        public bool AutoOrderNumber { get; set; }

        public bool ResetOrderNumberOnClosingDay { get; set; }

        /// <summary>
        /// Each added product gets its own row instead of raising the quantity of a matching row.
        /// </summary>
        public bool RowPerItem { get; set; }

        public decimal DefaultQuantity { get; set; } = 1;

        public bool UseTaxInclusiveSalesPrice { get; set; } = true;

        public DiscountApplyRule DiscountApplyRule { get; set; }

        public bool AllowNegativePrices { get; set; }

        public bool ValidateCostPrice { get; set; }

        public bool RequireVoidReason { get; set; }

        public bool ShowPrintReceiptDialog { get; set; }

        public ProductSearchType ProductSearchType { get; set; }

        public ProductSort ProductSort { get; set; }

        /// <summary>
        /// Largest width and height of product and group images, in pixels.
        /// </summary>
        public int? MaxImageSize { get; set; } = 200;

        /// <summary>
        /// Days until an unpaid document falls due when the customer sets none.
        /// </summary>
        public int DefaultDueDate { get; set; }

        public bool IsBusinessDaySelectionEnabled { get; set; }

        public bool IsStartingCashEnabled { get; set; }

        public bool AutoBackup { get; set; }
    }
}
