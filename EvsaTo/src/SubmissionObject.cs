using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace EvsaTo
{
	/// <summary>
	/// Each report type fixes at creation which fields must be filled. Submit checks them, fetches
	/// a challenge token, then posts fields and files as one multipart form.
	/// </summary>
	public class SubmissionObject : ISubmissionData, INotifyPropertyChanged, IDataErrorInfo
	{
		#region E N U M

		/// <summary>
		///  A set of common tags asociated with product lines. A "dev build" only makes sense in conjuntion with its product line tag.
		/// </summary>
		public enum CommonTags
		{
			[Description("DevBuild")]
			DeveloperBuild,
			[Description("DevSystem")]
			DevelopmentSystem,
			[Description("HumanEvaluation")]
			ProductLineHumanEvaluation,
			[Description("Neuroscience")]
			ProductLineNeuroscience,
			[Description("Polygraph")]
			ProductLinePolygraph,
			[Description("Clegg")]
			ProductLineClegg,
			[Description("Utility")]
			Utility
		}

		/// <summary>
		/// The types of support Reports that can be submitted via the API
		/// </summary>
		public enum ReportTypes
		{
			/// <summary>
			/// preferred report type ONLY for generalized customer inquiries
			/// </summary>
			[Description("RptQuestion")]
			GeneralQuestion,
			/// <summary>
			/// preferred report type ONLY for standard ERROR messages
			/// </summary>
			[Description("RptError")]
			ErrorReport,
			/// <summary>
			/// preferred report type ONLY for FATAL ERROR messages - will crash application
			/// </summary>
			[Description("RptFatalError")]
			FatalErrorReport,
			/// <summary>
			/// Avoid using this report type directly
			/// </summary>
			[Description("RptHidden")]
			HiddenFileSubmission,
			/// <summary>
			/// preferred report type ONLY for general log file submitssions
			/// </summary>
			[Description("RptFileSubmission")]
			GeneralFileSubmission
		}

		/// <summary>
		/// Bitwise field of properties that are required to be set before calling <see cref="Submit"/>
		/// </summary>
		[Flags]
		public enum RequirementFlags
		{
			None = 0,
			ContactInfo = 1 << 0,
			UserMessage = 1 << 1,
			FileAttachments = 1 << 2
		}

		#endregion

		#region S T A T I C

		private SubmissionObject(ReportTypes reportType)
		{
			ReportType = reportType;
			// The report type's description is always the first tag. Tags are a set, so adding it
			// again has no effect.
			AddTags(reportType.DescriptionAttr());
			// Flags per type. For example, ErrorReport requires ContactInfo and FileAttachments
			// but no user message.
			switch (reportType)
			{
				case ReportTypes.GeneralQuestion:
					Requirements = RequirementFlags.ContactInfo | RequirementFlags.UserMessage;
					break;

				case ReportTypes.ErrorReport:
					Requirements = RequirementFlags.ContactInfo | RequirementFlags.FileAttachments;
					break;

				case ReportTypes.FatalErrorReport:
					Requirements = RequirementFlags.ContactInfo | RequirementFlags.UserMessage | RequirementFlags.FileAttachments;
					break;

				case ReportTypes.HiddenFileSubmission:
					Requirements = RequirementFlags.FileAttachments;
					break;

				case ReportTypes.GeneralFileSubmission:
					Requirements = RequirementFlags.ContactInfo | RequirementFlags.FileAttachments;
					break;

				default:
					throw new NotImplementedException($"Unknown report type {reportType}");
			}

			// Only fields in this list are checked by IsValid and reported by Error.
			myResettablePropertyCollection.Add(myApplicationMessage);
			myResettablePropertyCollection.Add(myApplicationName);
			myResettablePropertyCollection.Add(myApplicationVersion);
			myResettablePropertyCollection.Add(myCustomerEmail);
			myResettablePropertyCollection.Add(myCustomerMessage);
			myResettablePropertyCollection.Add(myCustomerName);
			myResettablePropertyCollection.Add(myCustomerPhone);
			foreach (var resettable in myResettablePropertyCollection)
			{
				// Re-raise each field's change under this object's PropertyChanged, with the
				// field's own name.
				resettable.PropertyChanged += MyResettablePropertyChanged;
			}
		}

		const string UrlForChallenge = "https://support.example/ContactSupport/Submit/Challenge";
		const string UrlForSubmit = "https://support.example/ContactSupport/Submit/SubmitReport";
		const string MessageErrorNoToken = "Could not obtain authentication from remote server.";
		const string MessageErrorValidation = "One or more required values were not set.";

		/// <summary>
		/// The support server's address (scheme, host, port) that the paths of the two URLs above go to.
		/// The environment variable EVSATO_SUPPORT_SERVER sets it at start; otherwise it is the URLs' own.
		/// </summary>
		public static string SupportServerAddress { get; set; } = Environment.GetEnvironmentVariable("EVSATO_SUPPORT_SERVER") ?? new Uri(UrlForChallenge).GetLeftPart(UriPartial.Authority);

		public static SubmissionObject GenerateQuestion()
		{
			return new SubmissionObject(ReportTypes.GeneralQuestion);
		}

		public static SubmissionObject GenerateErrorReport()
		{
			return new SubmissionObject(ReportTypes.ErrorReport);
		}

		public static SubmissionObject GenerateFatalError()
		{
			return new SubmissionObject(ReportTypes.FatalErrorReport);
		}

		public static SubmissionObject GenerateHiddenFileSubmission()
		{
			return new SubmissionObject(ReportTypes.HiddenFileSubmission);
		}

		public static SubmissionObject GenerateFileSubmission()
		{
			return new SubmissionObject(ReportTypes.GeneralFileSubmission);
		}

		#endregion

		#region P R O P E R T I E S

		public RequirementFlags Requirements
		{
			get;
		}

		public ReportTypes ReportType
		{
			get;
		}

		public string ApplicationMessage
		{
			get
			{
				return myApplicationMessage.ValueCurrent;
			}
			set
			{
				myApplicationMessage.ValueCurrent = value;
			}
		}

		public string ApplicationName
		{
			get
			{
				return myApplicationName.ValueCurrent;
			}
			set
			{
				myApplicationName.ValueCurrent = value;
			}
		}

		public string ApplicationVersion
		{
			get
			{
				return myApplicationVersion.ValueCurrent;
			}
			set
			{
				myApplicationVersion.ValueCurrent = value;
			}
		}

		public string CustomerEmail
		{
			get
			{
				return myCustomerEmail.ValueCurrent;
			}
			set
			{
				myCustomerEmail.ValueCurrent = value;
			}
		}

		public string CustomerMessage
		{
			get
			{
				return myCustomerMessage.ValueCurrent;
			}
			set
			{
				myCustomerMessage.ValueCurrent = value;
			}
		}

		public string CustomerName
		{
			get
			{
				return myCustomerName.ValueCurrent;
			}
			set
			{
				myCustomerName.ValueCurrent = value;
			}
		}

		public string CustomerPhone
		{
			get
			{
				return myCustomerPhone.ValueCurrent;
			}
			set
			{
				myCustomerPhone.ValueCurrent = value;
			}
		}

		public bool IsValid
		{
			get
			{
				// Invalid as soon as any listed field yields a non-empty message from the indexer.
				var requiredPropertyNameCollection = myResettablePropertyCollection.Select(a => a.PropertyName);
				foreach (var name in requiredPropertyNameCollection)
				{
					if (!string.IsNullOrEmpty(this[name]))
					{
						return false;
					}
				}
				return true;
			}
		}

		public string ReportTags
		{
			get
			{
				var builder = new StringBuilder();
				foreach (var tag in myTags)
				{
					if (builder.Length > 0) builder.Append('|');
					builder.Append(tag);
				}
				return builder.ToString();
			}
			// The empty setter makes the property writable to reflection, so ToXElement writes it
			// out; any value assigned to it is discarded.
			set { }
		}

		#region E R R O R S

		public string Error
		{
			get
			{
				var builder = new StringBuilder();
				var propertyNameCollection = myResettablePropertyCollection.Select(a => a.PropertyName);
				foreach (var name in propertyNameCollection)
				{
					var result = this[name];
					if (!string.IsNullOrEmpty(result))
					{
						// Messages are joined by two spaces; the result is empty when all fields
						// pass.
						if (builder.Length > 0) builder.Append("  ");
						builder.Append(result);
					}
				}

				return builder.ToString();
			}
		}

		public string this[string columnName]
		{
			get
			{
				switch (columnName)
				{
					case nameof(ApplicationMessage):
						// Application fields are required for every report type. Values are
						// trimmed, so whitespace alone counts as empty.
						if (string.IsNullOrEmpty(ApplicationMessage.Trim()))
						{
							return columnName + " cannot be empty.";
						}
						break;

					case nameof(ApplicationName):
						if (string.IsNullOrEmpty(ApplicationName.Trim()))
						{
							return columnName + " cannot be empty.";
						}
						break;

					case nameof(ApplicationVersion):
						if (string.IsNullOrEmpty(ApplicationVersion.Trim()))
						{
							return columnName + " cannot be empty.";
						}
						break;

					case nameof(CustomerName):
						if ((Requirements & RequirementFlags.ContactInfo) == RequirementFlags.ContactInfo)
						{
							if (string.IsNullOrEmpty(CustomerName.Trim()))
							{
								return columnName + " cannot be empty.";
							}
						}
						break;

					case nameof(CustomerEmail):
						if ((Requirements & RequirementFlags.ContactInfo) == RequirementFlags.ContactInfo)
						{
							// Either phone or email satisfies contact info; when both are empty,
							// both fields report an error.
							var phone = CustomerPhone.Trim();
							var email = CustomerEmail.Trim();
							if (string.IsNullOrEmpty(phone) && string.IsNullOrEmpty(email))
							{
								return columnName + " cannot be empty.";
							}
						}
						break;

					case nameof(CustomerPhone):
						if ((Requirements & RequirementFlags.ContactInfo) == RequirementFlags.ContactInfo)
						{
							var phone = CustomerPhone.Trim();
							var email = CustomerEmail.Trim();
							if (string.IsNullOrEmpty(phone) && string.IsNullOrEmpty(email))
							{
								return columnName + " cannot be empty.";
							}
						}
						break;

					case nameof(CustomerMessage):
						if ((Requirements & RequirementFlags.UserMessage) == RequirementFlags.UserMessage)
						{
							if (string.IsNullOrEmpty(CustomerMessage.Trim()))
							{
								return columnName + " cannot be empty.";
							}
						}
						break;
				}

				return string.Empty;
			}
		}

		#endregion

		#endregion

		#region P U B L I C

		/// <summary>
		/// Use this to add tags that help identify your submission
		/// </summary>
		/// <param name="tags">any number of tag strings</param>
		/// <remarks>you are encouraged to use the <see cref="CommonTags"/> where ever possible. One exception, if you are submiting files from a dev build that is not of a specific product line (i.e. utility) make sure to add <see cref="CommonTags.Utility"/> with <see cref="CommonTags.DeveloperBuild"/></remarks>
		/// <example><code>mySubmissionObject.AddTags(CommonTags.ProductLineClegg, CommonTags.Utility);</code></example>
		public void AddTags(params string[] tags)
		{
			foreach (var tag in tags)
			{
				myTags.Add(tag);
			}
		}

		/// <summary>
		/// Use this to add tags that help identify your submission
		/// </summary>
		/// <param name="tags">any number of standardized tags</param>
		/// <remarks>you are encouraged to use the <see cref="CommonTags"/> where ever possible. One exception, if you are submiting files from a dev build that is not of a specific product line (i.e. utility) make sure to add <see cref="CommonTags.Utility"/> with <see cref="CommonTags.DeveloperBuild"/></remarks>
		/// <example><code>mySubmissionObject.AddTags(CommonTags.ProductLineClegg, CommonTags.Utility);</code></example>
		public void AddTags(params CommonTags[] tags)
		{
			foreach (var tag in tags)
			{
				myTags.Add(tag.DescriptionAttr());
			}
		}

		public void AddFiles(params string[] fileNames)
		{
			foreach (var fileName in fileNames)
			{
				myFiles.Add(fileName);
			}
		}

		public void ClearFiles()
		{
			myFiles.Clear();
		}

		/// <summary>
		/// Validation runs first, so an invalid object makes no network call.
		/// </summary>
		public async Task<ValidationResult> Submit()
		{
			if (!IsValid)
			{
				// IsValid is a new property implemented by this class that loosely follows the interface IDataErrorInfo
				// the interface IDataErrorInfo is more commonly used in WPF applications, though I provide convenient
				// access through this object. You can example what individual properties might be flagged as wrong by
				// indexing the object by property name and examination of the returned value

				return ValidationResult.Error(MessageErrorValidation);
			}

			try
			{
				using (var client = new HttpClient())
				{
					var response = await client.GetAsync(SupportServerAddress.TrimEnd('/') + new Uri(UrlForChallenge).AbsolutePath);
					// The body arrives wrapped in quotes, which must be stripped before it can be
					// parsed.
					var serializedToken = (await response.Content.ReadAsStringAsync()).Trim('"');
					var token = ChallengeToken.FromXmlString(serializedToken);
					if (token == null)
					{
						return ValidationResult.Error(MessageErrorNoToken);
					}

					// set with token information
					var submissionModel = ToSubmissionModel();
					// The token's identifier and answer travel with the form; the identifier is
					// also expected back in the response.
					submissionModel.SubmissionIdentifier = token.Identifier;
					submissionModel.SubmissionAnswer = token.Answer;

					using (var form = new MultipartFormDataContent())
					{
						// iterate all properties of serializable submission object model and add to form
						var allPropertyCollection = typeof(SubmissionModel).GetProperties();
						foreach (var prop in allPropertyCollection)
						{
							if (!string.IsNullOrEmpty(prop.GetValue(submissionModel) as string))
							{
								form.Add(new StringContent(prop.GetValue(submissionModel) as string), prop.Name);
							}
						}

						// add files to submission request
						if (myFiles.Any())
						{
							// The index advances only for attached files, so part names stay
							// without gaps: SubmitFile00, SubmitFile01, even when a missing or
							// empty file lies between them.
							var index = 0;
							foreach (var filePath in myFiles)
							{
								try
								{
									// make sure file exists
									if (!File.Exists(filePath))
									{
										continue;
									}

									// read into byte [] and skip empty files
									var buffer = File.ReadAllBytes(filePath);
									if (!buffer.Any())
									{
										continue;
									}

									// add to content form
									var filename = Path.GetFileName(filePath);
									// Only the file name, not its directory, is sent with each
									// part.
									form.Add(new ByteArrayContent(buffer), string.Format("{0}{1:00}", "SubmitFile", index), filename);
									++index;
								}
								catch (Exception ex)
								{
									// A file that cannot be read is skipped, and the rest of the
									// submission still goes out.
									Console.WriteLine($"Error attaching file {ex}");
								}
							}
						}

						// attempt to upload
						var submissionResponse = await client.PostAsync(SupportServerAddress.TrimEnd('/') + new Uri(UrlForSubmit).AbsolutePath, form);
						var submissionText = submissionResponse.Content.ReadAsStringAsync();
						// Success requires a success status and a response body that contains the
						// token's identifier.
						if (submissionResponse.IsSuccessStatusCode && !string.IsNullOrEmpty(submissionText.Result) && submissionText.Result.Contains(token.Identifier))
						{
							return ValidationResult.Success();
						}

						// Any other outcome returns the HTTP reason phrase.
						return ValidationResult.Error(submissionResponse.ReasonPhrase);
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception thrown above comes back as an error result instead of propagating.
				return ValidationResult.Error(ex);
			}
		}

		/// <summary>
		/// Serializes the <see cref="SubmissionObject"/> to an <see cref="XElement"/>.
		/// </summary>
		public XElement ToXElement()
		{
			var result = new XElement("SubmissionObject");
			var submissionType = GetType();
			var propertyCollection = submissionType.GetProperties();
			foreach (var property in propertyCollection)
			{
				// Only read/write properties are written, so Requirements, ReportType, IsValid,
				// Error and the indexer are left out.
				if (property.CanRead && property.CanWrite)
				{
					var element = new XElement(property.Name, property.GetValue(this));
					result.Add(element);
				}
			}

			// The Tags element appears only when there is at least one tag.
			if (myTags.Any())
			{
				var tagsContainer = new XElement("Tags");
				foreach (var tag in myTags)
				{
					var item = new XElement("Tag", tag);
					tagsContainer.Add(item);
				}
				result.Add(tagsContainer);
			}
			return result;
		}

		#endregion

		#region P R I V A T E

		private SubmissionModel ToSubmissionModel()
		{
			var result = new SubmissionModel();
			// Values are copied by matching name from this object onto the interface properties;
			// names with no match keep the model's defaults.
			var parentSubmissionModelDataProperties = typeof(ISubmissionData).GetProperties();
			foreach (var parentProperty in parentSubmissionModelDataProperties)
			{
				var childProperty = GetType().GetProperty(parentProperty.Name);
				if (childProperty != null)
				{
					parentProperty.SetValue(result, childProperty.GetValue(this));
				}
			}

			return result;
		}

		private void MyResettablePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			PropertyChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Sets, so a repeated tag or file path is sent once.
		/// </summary>
		readonly HashSet<string> myTags = new HashSet<string>();

		readonly HashSet<string> myFiles = new HashSet<string>();

		readonly List<IResettableProperty> myResettablePropertyCollection = new List<IResettableProperty>();

		readonly ResettableProperty<string> myApplicationMessage = new ResettableProperty<string>(string.Empty, nameof(ApplicationMessage));
		readonly ResettableProperty<string> myApplicationName = new ResettableProperty<string>(string.Empty, nameof(ApplicationName));
		readonly ResettableProperty<string> myApplicationVersion = new ResettableProperty<string>(string.Empty, nameof(ApplicationVersion));
		readonly ResettableProperty<string> myCustomerEmail = new ResettableProperty<string>(string.Empty, nameof(CustomerEmail));
		readonly ResettableProperty<string> myCustomerMessage = new ResettableProperty<string>(string.Empty, nameof(CustomerMessage));
		readonly ResettableProperty<string> myCustomerName = new ResettableProperty<string>(string.Empty, nameof(CustomerName));
		readonly ResettableProperty<string> myCustomerPhone = new ResettableProperty<string>(string.Empty, nameof(CustomerPhone));

		#endregion

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
