/*
 * Backs a settings screen for document number patterns: one default pattern plus per-document-type
 * overrides, stored as templates under "Document.Number.Pattern" and
 * "Document.Number.Pattern.<type code>". The constructor resolves the document types and then
 * loads the stored templates into the default pattern and the Overrides list. It also records
 * which override keys already existed. Commands add or remove override rows and reset the default,
 * and changing the default re-raises the preview and warning properties. Nothing is persisted
 * until Save runs.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brinevex.Common.Helpers;

namespace Brinevex.Pos.ViewModels
{
	public class DocumentsSettingsViewModel : ViewModelBase
	{
		const string DEFAULT_DOCUMENT_NUMBER_PATTERN = "%YEAR%-%TYPE%-%COUNTER%";
		const string COUNTER_PART = "%COUNTER%";

		Document exampleDocument;

		public RelayCommand ResetDefaultDocumentNumberFormat { get; set; }
		public RelayCommand AddOverride { get; set; }
		public RelayCommand RemoveOverride { get; set; }

		private ITemplateService TemplateService => BrinevexContainer.Resolve<ITemplateService>();

		private IDocumentNumberService DocumentNumberService => BrinevexContainer.Resolve<IDocumentNumberService>();

		public ObservableCollection<NumberFormatOverrideViewModel> Overrides { get; set; } = new ObservableCollection<NumberFormatOverrideViewModel>();

		string _defaultDocumentNumberPattern = DEFAULT_DOCUMENT_NUMBER_PATTERN;

		/// <summary>
		/// Override template keys found at load time. Save compares them with the current rows to
		/// decide which stored keys to delete.
		/// </summary>
		List<string> existingPatterns = new List<string>();

		public DocumentsSettingsViewModel()
		{
			if (!IsInDesignMode)
			{
				// Reset stays disabled while the pattern is empty or already equals the default.
				ResetDefaultDocumentNumberFormat = new RelayCommand(x =>
				{
					DefaultDocumentNumberPattern = DEFAULT_DOCUMENT_NUMBER_PATTERN;
				},
				x => !string.IsNullOrEmpty(DefaultDocumentNumberPattern) && DefaultDocumentNumberPattern != DEFAULT_DOCUMENT_NUMBER_PATTERN);

				// Must be filled before LoadExistingTemplates, which maps template keys back to
				// these types.
				DocumentTypes = BrinevexContainer.Resolve<IDocumentService>().GetDocumentTypes().ToList();

				LoadExistingTemplates();

				AddOverride = new RelayCommand(x =>
				{
					OnAddOverride();
				});

				RemoveOverride = new RelayCommand(x =>
				{
					OnRemoveOverride((NumberFormatOverrideViewModel)x);
				});
			}
		}

		private void LoadExistingTemplates()
		{
			// For example, type code "200" maps to key "Document.Number.Pattern.200". ToDictionary
			// throws if two types share a code.
			var documentTypesTemplates = DocumentTypes.ToDictionary(x => string.Format("{0}.{1}", "Document.Number.Pattern", x.Code), x => x);

			// Item1 is the template key and Item2 its pattern. A stored key that matches no known
			// document type is skipped and never recorded.
			foreach (var pattern in TemplateService.FindTemplates("Document.Number.Pattern"))
			{
				// Default format
				if (pattern.Item1.Equals("Document.Number.Pattern"))
				{
					DefaultDocumentNumberPattern = pattern.Item2;
				}
				else
				{
					// Document type override
					if (documentTypesTemplates.ContainsKey(pattern.Item1))
					{
						existingPatterns.Add(pattern.Item1);

						Overrides.Add(new NumberFormatOverrideViewModel(documentTypesTemplates[pattern.Item1], pattern.Item2));
					}
				}
			}
		}

		private void OnAddOverride()
		{
			// A new row starts with the first document type, or null if there are none.
			// HasOverrides is computed, so its change is raised by hand.
			Overrides.Add(new NumberFormatOverrideViewModel(DocumentTypes.FirstOrDefault(), DEFAULT_DOCUMENT_NUMBER_PATTERN));

			OnPropertyChanged(nameof(HasOverrides));
		}

		private void OnRemoveOverride(NumberFormatOverrideViewModel x)
		{
			Overrides.Remove(x);

			OnPropertyChanged(nameof(HasOverrides));
		}

		public string DefaultDocumentNumberPattern
		{
			get
			{
				return _defaultDocumentNumberPattern;
			}
			set
			{
				_defaultDocumentNumberPattern = value;

				OnPropertyChanged(nameof(DefaultDocumentNumberPattern));
				OnPropertyChanged(nameof(DocumentNumberExample));
				OnPropertyChanged(nameof(ShowNoCounterWarning));
			}
		}

		public string FallbackPattern => DEFAULT_DOCUMENT_NUMBER_PATTERN;

		/// <summary>
		/// Previews the number for a fixed sample document with counter 1. A blank or whitespace
		/// pattern previews the default instead, matching what Save writes.
		/// </summary>
		public string DocumentNumberExample => DocumentNumberService.GetNextDocumentNumberFor(ExampleDocument, 1, StringHelper.TrimToNull(DefaultDocumentNumberPattern) ?? DEFAULT_DOCUMENT_NUMBER_PATTERN);

		public List<DocumentType> DocumentTypes { get; }

		public bool HasOverrides => Overrides != null && Overrides.Any();

		Document ExampleDocument
		{
			get
			{
				if (exampleDocument == null)
				{
					exampleDocument = new Document
					{
						Date = DateTime.Today,
						DocumentType = new DocumentType
						{
							Code = "200"
						},
						Customer = new Customer
						{
							Code = "001"
						}
					};
				}

				return exampleDocument;
			}
		}

		/// <summary>
		/// The search is case-insensitive, so "%counter%" counts. A blank pattern shows no warning
		/// because it falls back to the default.
		/// </summary>
		public bool ShowNoCounterWarning => !string.IsNullOrWhiteSpace(DefaultDocumentNumberPattern) && DefaultDocumentNumberPattern.IndexOf(COUNTER_PART, StringComparison.OrdinalIgnoreCase) < 0;

		public void Save()
		{
			// Remove existing templates
			foreach (var pattern in existingPatterns)
			{
				// A stored key is deleted only when no current row maps to it. If a row's type was
				// changed, its old key is deleted and the new key is written below.
				if (!Overrides.Any(x => pattern.Equals(x.Pattern)))
				{
					TemplateService.Delete(pattern);
				}
			}

			// Save default
			TemplateService.SaveTemplate("Document.Number.Pattern", StringHelper.TrimToNull(DefaultDocumentNumberPattern) ?? DEFAULT_DOCUMENT_NUMBER_PATTERN);

			// Save overrides
			foreach (var x in Overrides)
			{
				// Rows sharing a document type share a key, so the last such row's format wins.
				TemplateService.SaveTemplate(x.Pattern, x.Format);
			}
		}

		public class NumberFormatOverrideViewModel
		{
			public NumberFormatOverrideViewModel(DocumentType documentType, string format)
			{
				DocumentType = documentType;
				Format = format;
			}

			public DocumentType DocumentType { get; set; }
			public string Format { get; set; }

			/// <summary>
			/// A row with no document type yields the key "Document.Number.Pattern.", with nothing
			/// after the dot.
			/// </summary>
			public string Pattern => string.Format("{0}.{1}", "Document.Number.Pattern", DocumentType?.Code);
		}
	}
}
