-- Rows the program looks up without creating them.

-- The first user, so that someone can log in (UserRepository.GetUser matches the SHA-256 hex of
-- the password): password "admin", highest access level.
INSERT INTO User (Id, FirstName, LastName, AccessLevel, Password, IsEnabled) VALUES (1, 'Admin', NULL, 9, '8C6976E5B5410415BDE908BD4DEE15DFB167A9C873FC4BB8A81F6F2AB448A918', 1);

-- The default customer: CustomerService.GetDefaultCustomer reads Id 1, and a database reset keeps it.
INSERT INTO Customer (Id, Name, IsEnabled, IsCustomer, IsSupplier) VALUES (1, 'Customer', 1, 1, 0);

-- The countries (ISO 3166-1 code and name): a customer and the company each need one, and the
-- countries tab keeps the list.
INSERT INTO Country (Name, Code) VALUES
    ('Afghanistan', 'AF'), ('Åland Islands', 'AX'), ('Albania', 'AL'), ('Algeria', 'DZ'),
    ('American Samoa', 'AS'), ('Andorra', 'AD'), ('Angola', 'AO'), ('Anguilla', 'AI'),
    ('Antarctica', 'AQ'), ('Antigua and Barbuda', 'AG'), ('Argentina', 'AR'), ('Armenia', 'AM'),
    ('Aruba', 'AW'), ('Australia', 'AU'), ('Austria', 'AT'), ('Azerbaijan', 'AZ'),
    ('Bahamas', 'BS'), ('Bahrain', 'BH'), ('Bangladesh', 'BD'), ('Barbados', 'BB'),
    ('Belarus', 'BY'), ('Belgium', 'BE'), ('Belize', 'BZ'), ('Benin', 'BJ'), ('Bermuda', 'BM'),
    ('Bhutan', 'BT'), ('Bolivia', 'BO'), ('Bonaire, Sint Eustatius and Saba', 'BQ'),
    ('Bosnia and Herzegovina', 'BA'), ('Botswana', 'BW'), ('Bouvet Island', 'BV'), ('Brazil', 'BR'),
    ('British Indian Ocean Territory', 'IO'), ('Brunei Darussalam', 'BN'), ('Bulgaria', 'BG'),
    ('Burkina Faso', 'BF'), ('Burundi', 'BI'), ('Cabo Verde', 'CV'), ('Cambodia', 'KH'),
    ('Cameroon', 'CM'), ('Canada', 'CA'), ('Cayman Islands', 'KY'),
    ('Central African Republic', 'CF'), ('Chad', 'TD'), ('Chile', 'CL'), ('China', 'CN'),
    ('Christmas Island', 'CX'), ('Cocos (Keeling) Islands', 'CC'), ('Colombia', 'CO'),
    ('Comoros', 'KM'), ('Congo', 'CG'), ('Congo, The Democratic Republic of the', 'CD'),
    ('Cook Islands', 'CK'), ('Costa Rica', 'CR'), ('Côte d''Ivoire', 'CI'), ('Croatia', 'HR'),
    ('Cuba', 'CU'), ('Curaçao', 'CW'), ('Cyprus', 'CY'), ('Czechia', 'CZ'), ('Denmark', 'DK'),
    ('Djibouti', 'DJ'), ('Dominica', 'DM'), ('Dominican Republic', 'DO'), ('Ecuador', 'EC'),
    ('Egypt', 'EG'), ('El Salvador', 'SV'), ('Equatorial Guinea', 'GQ'), ('Eritrea', 'ER'),
    ('Estonia', 'EE'), ('Eswatini', 'SZ'), ('Ethiopia', 'ET'),
    ('Falkland Islands (Malvinas)', 'FK'), ('Faroe Islands', 'FO'), ('Fiji', 'FJ'),
    ('Finland', 'FI'), ('France', 'FR'), ('French Guiana', 'GF'), ('French Polynesia', 'PF'),
    ('French Southern Territories', 'TF'), ('Gabon', 'GA'), ('Gambia', 'GM'), ('Georgia', 'GE'),
    ('Germany', 'DE'), ('Ghana', 'GH'), ('Gibraltar', 'GI'), ('Greece', 'GR'), ('Greenland', 'GL'),
    ('Grenada', 'GD'), ('Guadeloupe', 'GP'), ('Guam', 'GU'), ('Guatemala', 'GT'),
    ('Guernsey', 'GG'), ('Guinea', 'GN'), ('Guinea-Bissau', 'GW'), ('Guyana', 'GY'),
    ('Haiti', 'HT'), ('Heard Island and McDonald Islands', 'HM'),
    ('Holy See (Vatican City State)', 'VA'), ('Honduras', 'HN'), ('Hong Kong', 'HK'),
    ('Hungary', 'HU'), ('Iceland', 'IS'), ('India', 'IN'), ('Indonesia', 'ID'), ('Iran', 'IR'),
    ('Iraq', 'IQ'), ('Ireland', 'IE'), ('Isle of Man', 'IM'), ('Israel', 'IL'), ('Italy', 'IT'),
    ('Jamaica', 'JM'), ('Japan', 'JP'), ('Jersey', 'JE'), ('Jordan', 'JO'), ('Kazakhstan', 'KZ'),
    ('Kenya', 'KE'), ('Kiribati', 'KI'), ('Kuwait', 'KW'), ('Kyrgyzstan', 'KG'), ('Laos', 'LA'),
    ('Latvia', 'LV'), ('Lebanon', 'LB'), ('Lesotho', 'LS'), ('Liberia', 'LR'), ('Libya', 'LY'),
    ('Liechtenstein', 'LI'), ('Lithuania', 'LT'), ('Luxembourg', 'LU'), ('Macao', 'MO'),
    ('Madagascar', 'MG'), ('Malawi', 'MW'), ('Malaysia', 'MY'), ('Maldives', 'MV'), ('Mali', 'ML'),
    ('Malta', 'MT'), ('Marshall Islands', 'MH'), ('Martinique', 'MQ'), ('Mauritania', 'MR'),
    ('Mauritius', 'MU'), ('Mayotte', 'YT'), ('Mexico', 'MX'),
    ('Micronesia, Federated States of', 'FM'), ('Moldova', 'MD'), ('Monaco', 'MC'),
    ('Mongolia', 'MN'), ('Montenegro', 'ME'), ('Montserrat', 'MS'), ('Morocco', 'MA'),
    ('Mozambique', 'MZ'), ('Myanmar', 'MM'), ('Namibia', 'NA'), ('Nauru', 'NR'), ('Nepal', 'NP'),
    ('Netherlands', 'NL'), ('New Caledonia', 'NC'), ('New Zealand', 'NZ'), ('Nicaragua', 'NI'),
    ('Niger', 'NE'), ('Nigeria', 'NG'), ('Niue', 'NU'), ('Norfolk Island', 'NF'),
    ('North Korea', 'KP'), ('North Macedonia', 'MK'), ('Northern Mariana Islands', 'MP'),
    ('Norway', 'NO'), ('Oman', 'OM'), ('Pakistan', 'PK'), ('Palau', 'PW'),
    ('Palestine, State of', 'PS'), ('Panama', 'PA'), ('Papua New Guinea', 'PG'), ('Paraguay', 'PY'),
    ('Peru', 'PE'), ('Philippines', 'PH'), ('Pitcairn', 'PN'), ('Poland', 'PL'), ('Portugal', 'PT'),
    ('Puerto Rico', 'PR'), ('Qatar', 'QA'), ('Réunion', 'RE'), ('Romania', 'RO'),
    ('Russian Federation', 'RU'), ('Rwanda', 'RW'), ('Saint Barthélemy', 'BL'),
    ('Saint Helena, Ascension and Tristan da Cunha', 'SH'), ('Saint Kitts and Nevis', 'KN'),
    ('Saint Lucia', 'LC'), ('Saint Martin (French part)', 'MF'),
    ('Saint Pierre and Miquelon', 'PM'), ('Saint Vincent and the Grenadines', 'VC'),
    ('Samoa', 'WS'), ('San Marino', 'SM'), ('Sao Tome and Principe', 'ST'), ('Saudi Arabia', 'SA'),
    ('Senegal', 'SN'), ('Serbia', 'RS'), ('Seychelles', 'SC'), ('Sierra Leone', 'SL'),
    ('Singapore', 'SG'), ('Sint Maarten (Dutch part)', 'SX'), ('Slovakia', 'SK'),
    ('Slovenia', 'SI'), ('Solomon Islands', 'SB'), ('Somalia', 'SO'), ('South Africa', 'ZA'),
    ('South Georgia and the South Sandwich Islands', 'GS'), ('South Korea', 'KR'),
    ('South Sudan', 'SS'), ('Spain', 'ES'), ('Sri Lanka', 'LK'), ('Sudan', 'SD'),
    ('Suriname', 'SR'), ('Svalbard and Jan Mayen', 'SJ'), ('Sweden', 'SE'), ('Switzerland', 'CH'),
    ('Syria', 'SY'), ('Taiwan', 'TW'), ('Tajikistan', 'TJ'), ('Tanzania', 'TZ'), ('Thailand', 'TH'),
    ('Timor-Leste', 'TL'), ('Togo', 'TG'), ('Tokelau', 'TK'), ('Tonga', 'TO'),
    ('Trinidad and Tobago', 'TT'), ('Tunisia', 'TN'), ('Türkiye', 'TR'), ('Turkmenistan', 'TM'),
    ('Turks and Caicos Islands', 'TC'), ('Tuvalu', 'TV'), ('Uganda', 'UG'), ('Ukraine', 'UA'),
    ('United Arab Emirates', 'AE'), ('United Kingdom', 'GB'), ('United States', 'US'),
    ('United States Minor Outlying Islands', 'UM'), ('Uruguay', 'UY'), ('Uzbekistan', 'UZ'),
    ('Vanuatu', 'VU'), ('Venezuela', 'VE'), ('Vietnam', 'VN'), ('Virgin Islands, British', 'VG'),
    ('Virgin Islands, U.S.', 'VI'), ('Wallis and Futuna', 'WF'), ('Western Sahara', 'EH'),
    ('Yemen', 'YE'), ('Zambia', 'ZM'), ('Zimbabwe', 'ZW');

-- Document types join their category and warehouse. DocumentService takes the categories by
-- Id (1 purchase, 2 sales, 3 inventory count), the sale and refund as the sales types with
-- stock going out (2) and in (1); purchases are DocumentTypeId 1 (moving average price) and
-- inventory counts DocumentTypeId 3. A document prints through its type's PrintTemplate, a
-- template of Templates/Ltr or Templates/Rtl: "Invoice" (which the A5 and KSA resolvers know),
-- "Refund" for the refund.
INSERT INTO Warehouse (Id, Name) VALUES (1, 'Warehouse');

INSERT INTO DocumentCategory (Id, Name, LanguageKey) VALUES (1, 'Purchase', 'DocumentCategory.Purchase');
INSERT INTO DocumentCategory (Id, Name, LanguageKey) VALUES (2, 'Sales', 'DocumentCategory.Sales');
INSERT INTO DocumentCategory (Id, Name, LanguageKey) VALUES (3, 'Inventory count', 'DocumentCategory.InventoryCount');

INSERT INTO DocumentType (Id, Name, Code, StockDirection, EditorType, PriceType, DocumentCategoryId, WarehouseId, LanguageKey, PrintTemplate) VALUES (1, 'Purchase', 'PUR', 1, 0, 0, 1, 1, 'DocumentType.Purchase', 'Invoice');
INSERT INTO DocumentType (Id, Name, Code, StockDirection, EditorType, PriceType, DocumentCategoryId, WarehouseId, LanguageKey, PrintTemplate) VALUES (2, 'Sale', 'INV', 2, 0, 1, 2, 1, 'DocumentType.Sale', 'Invoice');
INSERT INTO DocumentType (Id, Name, Code, StockDirection, EditorType, PriceType, DocumentCategoryId, WarehouseId, LanguageKey, PrintTemplate) VALUES (3, 'Inventory count', 'CNT', 1, 1, 0, 3, 1, 'DocumentType.InventoryCount', 'Invoice');
INSERT INTO DocumentType (Id, Name, Code, StockDirection, EditorType, PriceType, DocumentCategoryId, WarehouseId, LanguageKey, PrintTemplate) VALUES (4, 'Refund', 'REF', 1, 0, 1, 2, 1, 'DocumentType.Refund', 'Refund');

-- The default payment type (MainViewModel.DefaultPaymentType, the first enabled one by ordinal),
-- so that a fresh database has something to pay with.
INSERT INTO PaymentType (Id, Name, Code, IsChangeAllowed, Ordinal, IsEnabled, OpenCashDrawer, MarkAsPaid) VALUES (1, 'Cash', 'CASH', 1, 0, 1, 1, 1);

-- The Z report 0 that SystemRepository.ResetDatabase also puts back: open documents are those
-- after the last report's ToDocumentId.
INSERT INTO ZReport (Number, FromDocumentId, ToDocumentId) VALUES (0, 0, 0);
