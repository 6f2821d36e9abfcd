/*
 * Shared string keys and two small enums for the POS core. The static Constants class holds only
 * const strings: names for workflows, workflow and session variables, UI regions, security keys
 * and settings, so callers share one spelling. Each member is a const, so its value is copied into
 * every assembly that reads it at compile time. A changed value reaches another assembly only
 * after that assembly is rebuilt. The key is always the string value, not the constant's name, so
 * renaming a constant changes no key.
 */
using System;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Members have implicit values, Info 0 and Danger 1, so inserting or reordering members
    /// changes the number that any stored or cast value maps to.
    /// </summary>
    public enum AnnuncementType
    {
        Info,
        Danger,
    }

    /// <summary>
    /// Members are numbered from 0 in declaration order, Dark 0 through Night 5, so adding a scheme
    /// anywhere but the end shifts the numbers of those after it.
    /// </summary>
    public enum ColorScheme
    {
        Dark,
        Light,
        Dimmed,
        HighContrast,
        Gray,
        Night,
    }

    public static class Constants
    {
        /// <summary>
        /// Unlike the workflow keys below, this value is a plain upper-case word with no dotted
        /// prefix.
        /// </summary>
        public const string BUSINESS_DAY_SESSION_KEY = "BUSINESS_DAY";

        public const string WORKFLOW_ERROR_MESSAGE_KEY = "ErrorMessage";

        /// <summary>
        /// Its value is also the prefix of CHANGE_ITEM_QUANITY_WORKFLOW's value, which adds a
        /// Quantity segment.
        /// </summary>
        public const string ADD_ITEM_WORKFLOW = "Brinevex.Pos.Order.Item";

        public const string VOID_ITEMS_WORKFLOW = "Brinevex.Pos.Void";

        public const string CHANGE_ITEM_QUANITY_WORKFLOW = "Brinevex.Pos.Order.Item.Quantity";

        /// <summary>
        /// Shares the BusinessDay segment with CLOCK_OUT_WORKFLOW, whose value ends in ClockOut
        /// instead of Close.
        /// </summary>
        public const string CLOSE_DAY_WORKFLOW = "Brinevex.Pos.BusinessDay.Close";

        public const string REFUND_WORKFLOW = "Brinevex.Pos.Refund";

        public const string CLOCK_OUT_WORKFLOW = "Brinevex.Pos.BusinessDay.ClockOut";

        /// <summary>
        /// Workflow key for the Payment.
        /// </summary>
        public const string PAYMENT_WORKFLOW = "Brinevex.Pos.Payment";

        public const string SAVE_ORDER_WORKFLOW = "Brinevex.Pos.Order.Save";

        /// <summary>
        /// Base value for the three document workflows below, whose values append Delete, Create
        /// and Update.
        /// </summary>
        public const string DOCUMENT_WORKFLOW = "Brinevex.Pos.Document";

        public const string DELETE_DOCUMENT_WORKFLOW = "Brinevex.Pos.Document.Delete";

        public const string CREATE_DOCUMENT_WORKFLOW = "Brinevex.Pos.Document.Create";

        public const string UPDATE_DOCUMENT_WORKFLOW = "Brinevex.Pos.Document.Update";

        /// <summary>
        /// Every *_WORKFLOW value in this class, and AUTHENTICATION_WORKFLOW_KEY's value, begins
        /// with this string followed by a dot.
        /// </summary>
        public const string POS_APP_WORKFLOW_KEY = "Brinevex.Pos";

        public const string NEXT_TRANSITION_VARIABLE_KEY = "NEXT_TRANSITION";

        /// <summary>
        /// Its value is NEXT_TRANSITION_VARIABLE_KEY's value plus a _FAILURE suffix, so the two
        /// keys never coincide.
        /// </summary>
        public const string NEXT_TRANSITION_FAILURE_VARIABLE_KEY = "NEXT_TRANSITION_FAILURE";

        public const string REDIRECT_URL_VARIABLE_KEY = "REDIRECT_URL";

        public const string VIEW_MODEL_VARIABLE_KEY = "VIEW_MODEL";

        public const string PAYMENTS_VARIABLE_KEY = "PAYMENTS";

        /// <summary>
        /// Variable key values mix styles: some are upper snake case, while this one and others
        /// such as OrderNumber and Document are Pascal case, so match each value exactly.
        /// </summary>
        public const string ORDER_VARIABLE_KEY = "Order";

        /// <summary>
        /// Key representing currently selected item that should be "repeated/duplicated".
        /// </summary>
        public const string REPEAT_ITEM_VARIABLE_KEY = "REPEAT_ITEM";

        /// <summary>
        /// Key representing quantity that will be added during the "repeat" workflow if REPEAT_ITEM is present in the variables.
        /// </summary>
        public const string SPLIT_QUANTITY = "SPLIT_QUANTITY";

        public const string ORDER_NUMBER_VARIABLE_KEY = "OrderNumber";

        public const string DOCUMENT_VARIABLE_KEY = "Document";

        /// <summary>
        /// Region used for flyout.
        /// </summary>
        public const string REGION_FLYOUT = "Flyout";

        /// <summary>
        /// Region used for system settings.
        /// </summary>
        public const string REGION_SYSTEM_SETTINGS = "SystemSettings";

        /// <summary>
        /// Region used for print settings.
        /// </summary>
        public const string REGION_PRINT_SETTINGS = "PrintSettings";

        /// <summary>
        /// Region used for email settings.
        /// </summary>
        public const string REGION_EMAIL_SETTINGS = "EmailSettings";

        /// <summary>
        /// Region for products settings (modal).
        /// </summary>
        public const string REGION_PRODUCTS_SETTINGS = "ProductsSettings";
        /// <summary>
        /// Region for product price and tax selection.
        /// </summary>
        public const string REGION_PRODUCT_PRICE_AND_TAX = "Product.PriceAndTax";

        /// <summary>
        /// Region used for print preview.
        /// </summary>
        public const string REGION_RECEIPT_PRINT_DIALOG = "ReceiptPrintDialog";

        /// <summary>
        /// The Top suffix is the only difference from REGION_FLYOUT's value, so the two name
        /// separate regions.
        /// </summary>
        public const string REGION_FLYOUT_TOP = "FlyoutTop";

        /// <summary>
        /// This is a dotted region value, like REGION_PRODUCT_PRICE_AND_TAX and
        /// REGION_CUSTOMER_PAYMENT_TERMS, while most region values are single words.
        /// </summary>
        public const string REGION_FISCAL_PRINTER_RESOLVE_ERROR = "FiscalPrinter.Error.Resolve";

        /// <summary>
        /// Information about customer payment terms.
        /// </summary>
        public const string REGION_CUSTOMER_PAYMENT_TERMS = "Customer.Payment";

        /// <summary>
        /// Variable for bootstrap exceptions on docstore.
        /// </summary>
        public const string BOOTSTRAP_EXCEPTION_VARIABLE_KEY = "BOOTSTRAP_EXCEPTION";

        /// <summary>
        /// Transfer table workflow key.
        /// </summary>
        public const string TRANSFER_WORKFLOW = "Brinevex.Pos.Order.Transfer";

        /// <summary>
        /// ESTIMATE_CLEAR_WORKFLOW's value is this value plus a Clear segment.
        /// </summary>
        public const string ESTIMATE_WORKFLOW = "Brinevex.Pos.Order.Estimate";

        public const string ESTIMATE_CLEAR_WORKFLOW = "Brinevex.Pos.Order.Estimate.Clear";

        public const string USER_VARIABLE_KEY = "User";

        /// <summary>
        /// Its value differs from USER_VARIABLE_KEY's value, so the two entries are separate keys
        /// in any shared store.
        /// </summary>
        public const string AUTHORIZED_USER = "AUTH_USER";

        public const string AUTHENTICATION_WORKFLOW_KEY = "Brinevex.Pos.Authorization";

        public const string SECURITY_KEY_VARIABLE_KEY = "SecurityKey";

        public const string SECURITY_KEY_SETTINGS = "Settings";

        /// <summary>
        /// SECURITY_KEY_REPRINT_RECEIPT's value extends this value with a .Receipt segment.
        /// </summary>
        public const string SECURITY_KEY_SALES_HISTORY = "SalesHistory";
        public const string SECURITY_KEY_DELETE_DOCUMENT = "Invoices.Delete";

        public const string SECURITY_KEY_REFUND = "Refund";

        /// <summary>
        /// Both payment security values begin with Payment., this one and
        /// SECURITY_KEY_TAX_OVERRIDE's.
        /// </summary>
        public const string SECURITY_KEY_DISCOUNT = "Payment.Discount";

        public const string SECURITY_KEY_TAX_OVERRIDE = "Payment.TaxOverride";

        public const string SECURITY_KEY_OPEN_ORDERS = "Order.All";

        public const string SECURITY_KEY_OPEN_STARTING_CASH = "StartingCash";

        public const string SECURITY_KEY_REPRINT_RECEIPT = "SalesHistory.Receipt";

        public const string SECURITY_KEY_FLOOR_PLANS_DESIGN = "FloorPlans.Design";
        public const string SECURITY_KEY_CREDIT_PAYMENTS = "CreditPayments";

        public const string SHIFT_REPORTS_VARIABLE_KEY = "ShiftReports";
        public const string CLOSING_DAY_OPTION_VARIABLE_KEY = "ClosingDayOption";

        public const string PRINTS_DAILY_FISCAL_REPORTS_VARIABLE_KEY = "PrintsDailyFiscalReports";

        public const string CHANGE_ITEM_COMMENT_WORKFLOW = "Brinevex.Pos.Item.Comment";

        public const string VIEW_INVOICES_WORKFLOW = "Brinevex.Pos.Invoices";

        public const string CUSTOMER_VARIABLE_KEY = "Customer";

        public const string CUSTOMER_REQUIRED_VARIABLE_KEY = "Customer.Required";

        public const string ADD_CUSTOMER_WORKFLOW = "Brinevex.Pos.Customer.New";

        public const string RESTART = "Application.Restart";

        public const string LOAD_PRODUCTS_RESULT = "LoadProductsResult";

        /// <summary>
        /// Separate from APPLICATION_ONBOARDING_STATUS; the two values share no prefix.
        /// </summary>
        public const string OBNBOARDING_COMPLETE = "Onboarding.Complete";

        /// <summary>
        /// The Application.* values here, and APPLICATION_API_URL's Application.Api.BaseUrl, share
        /// one dotted prefix.
        /// </summary>
        public const string APPLICATION_ID = "Application.Id";

        public const string APPLICATION_USER_EMAIL_PROPERTY = "Application.User.Email";

        public const string APPLICATION_API_URL = "Application.Api.BaseUrl";

        public const string APPLICATION_ONBOARDING_STATUS = "Application.OnboardingStatus";



        public const string FIRST_RUN_VARIABLE_KEY = "FirstRun";

        public const string UPDATE_FILE_NAME = "Update.FileName";

        public const string RELOAD_CURRENT_TASK = "ReloadCurrentTask";

        /// <summary>
        /// Document number for the order.
        /// </summary>
        public const string REFERENCE_DOCUMENT_NUMBER_VARIABLE_KEY = "ReferenceDocumentNumber";

        /// <summary>
        /// Id of the document used on the order.
        /// </summary>
        public const string REFERENCE_DOCUMENT_ID_VARIABLE_KEY = "ReferenceDocumentId";

        public const string X_REPORT_DISABLED = "XReportDisabled";

        /// <summary>
        /// Tour is enabled for the session.
        /// </summary>
        public const string GUIDED_TOUR = "GuidedTourEnabled";

        public const string REGION_SELECTED_PRINTER_SETTINGS = "PrinterSettings";

        public const string RESET_PASSWORD_WORKFLOW = "Brinevex.Pos.ResetPassword";

        public const string MARK_AS_PAID_VARIABLE_KEY = "MarkDocumentPaid";

        public const string REGION_IMPORT_PRODUCTS = "Products.Import";

        public const string AUTHORIZATION_SESSION_KEY = "Api.Authorization";

        public const string IS_ITEM_PROMOTED_VARIABLE_KEY = "IS_ITEM_PROMOTED";

        public const string REFRESH_TOKEN = "Account.RefreshToken";

        public const string LICENSE_VALID_VARIABLE_KEY = "IS_LICENSE_VALID";

        public const string UNREGISTERED_PRODUCTS_VARIABLE_KEY = "UNREGISTERED_PRODUCTS";

        /// <summary>
        /// Key of the variable for skipping optional modules activation.
        /// </summary>
        public const string SKIP_OPTIONAL_MODULES = "SKIP_OPTIONAL_MODULES";

        /// <summary>
        /// Local account session key.
        /// </summary>
        public const string ACCOUNT = "ACCOUNT";

        /// <summary>
        /// This value and the next two each equal their constant's name.
        /// </summary>
        public const string STORE_ID = "STORE_ID";

        public const string STORES = "STORES";

        public const string LOAD_STORES = "LOAD_STORES";

        public const string ITEM_VARIABLE_KEY = "Item";

        /// <summary>
        /// Differs from ITEM_VARIABLE_KEY's value only by the trailing s, so the wrong constant
        /// reads a different variable.
        /// </summary>
        public const string ITEMS_VARIABLE_KEY = "Items";

        public const string SELECTED_ITEM_VARIABLE_KEY = "SELECTED_ITEM";

        public const string QUANTITY_VARIABLE_KEY = "QUANTITY";

        public const string INCOMPATIBLE_PLUGINS_VARIABLE_KEY = "INCOMPATIBLE_PLUGINS";

        public const string INCOMPATIBILITY_ERROR_VARIABLE_KEY = "INCOMPATIBLE_VERSION";

        /// <summary>
        /// Value is the bare word Index, not an upper-case or dotted form like most variable keys
        /// here.
        /// </summary>
        public const string ITEM_INDEX_VARIABLE_KEY = "Index";

        public const string DOCUMENT_NUMBER_TEMPLATE_NAME = "Document.Number.Pattern";

        public const string SKIP_PROMOTION_VARIABLE_KEY = "SKIP_PROMOTION";

        /// <summary>
        /// Unlike the other values, this value repeats the constant's full name, including the
        /// _VARIABLE_KEY suffix.
        /// </summary>
        public const string ORDER_CHANGE_PAYLOAD_VARIABLE_KEY = "ORDER_CHANGE_PAYLOAD_VARIABLE_KEY";

        public const string REGION_CASH_REGISTER = "CashRegister";

        /// <summary>
        /// Dotted settings-style value, like the Application.* keys above.
        /// </summary>
        public const string BACKUP_VERSION = "Database.Backup.Version";
    }
}
