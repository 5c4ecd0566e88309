/*
 * Implements a WPF support form that checks a product license against a web service, finds or
 * creates the requester as a Zendesk user, and files a ticket with attachments, tags and custom
 * fields. LoadAsync fills the form from two plugin hosts and stored contact details, then runs a
 * silent license check and ShowNotice. ShowNotice starts a ten-second timer that saves contact
 * details and a draft file. The license check leaves its outcome in the mode field, which
 * SetStatus, the status link, the alerts and ticket tagging all read. SetStatus is the one place
 * that colours the status line and enables the submit button, so most handlers end by calling it.
 * License, user and article lookups first probe the support address with CheckConnectionAsync.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using ZendeskApi_v2.Models.Articles;
using ZendeskApi_v2.Models.Shared;
using ZendeskApi_v2.Models.Tickets;
using ZendeskApi_v2.Models.Users;

namespace App.Views
{
	public sealed partial class SupportPanel : UserControl
	{
		/// <summary>
		/// Base address used for the connectivity probe, the Offline status text and link, and as
		/// the prefix of the API client address.
		/// </summary>
		private static string SupportUrl = StringResolver.GetString(-646519279);

		internal static readonly string SpellcheckMenuKey = StringResolver.GetString(-646520007);

		/// <summary>
		/// Outcome of the last license check. It starts as Unverified, so SetStatus keeps the
		/// submit button disabled until a check sets another mode.
		/// </summary>
		private PanelMode mode = PanelMode.Unverified;

		private string configPath;

		private AccountState accountState;

		/// <summary>
		/// Timeout in milliseconds (five seconds) applied to both the connectivity probe and the
		/// license request.
		/// </summary>
		private int requestTimeout = 5000;

		/// <summary>
		/// Set only at the end of LoadAsync. The save routines return early until then, so timer
		/// ticks during loading write nothing.
		/// </summary>
		internal bool IsReady;

		/// <summary>
		/// Snapshot taken by SetStatus when revertToOldStatus is true and restored when it is
		/// false, so a temporary "working" message can be undone.
		/// </summary>
		private string previousStatusText;

		private Brush previousStatusBrush;

		/// <summary>
		/// Key, validity and status of the last license check. CheckLicenseAsync returns them as a
		/// cached answer when the same key is checked again.
		/// </summary>
		private string lastLicenseKey = string.Empty;

		/// <summary>
		/// True while OnSubmitClick runs. SetStatus then keeps the submit button disabled, so a
		/// second click cannot start another ticket.
		/// </summary>
		private bool isSubmitting;

		private bool lastLicenseValid;

		private string lastLicenseStatus = string.Empty;

		/// <summary>
		/// Owner address from the license response, or null when the response marks the license as
		/// having no owner.
		/// </summary>
		private string licenseOwner;

		/// <summary>
		/// Thread-pool timer created by StartRefreshTimer and disposed by StopRefreshTimer. It is
		/// null when not running.
		/// </summary>
		private Timer refreshTimer;

		/// <summary>
		/// Client for the help-desk API. Its address is the support URL plus a resolved path
		/// suffix.
		/// </summary>
		private ZendeskApi_v2.ZendeskApi zendesk = new ZendeskApi_v2.ZendeskApi(string.Concat(SupportPanel.SupportUrl, StringResolver.GetString(-646519155)), "<ZENDESK_USER>", "<ZENDESK_API_TOKEN>");

		/// <summary>
		/// Description text as of the previous change event, used to detect a switch between empty
		/// and non-empty.
		/// </summary>
		private string lastDescription = string.Empty;

		/// <summary>
		/// Refilled with the spelling suggestions at the caret on each key-up in the subject or
		/// description box.
		/// </summary>
		private List<string> suggestions = new List<string>();

		/// <summary>
		/// Temp-folder file name for the draft, built around the plugin folder name.
		/// </summary>
		private string draftFileName = string.Concat(StringResolver.GetString(-646518866), PluginHost.PluginFolderName, StringResolver.GetString(-646519177));

		/// <summary>
		/// Guards disposal of the timer and the final save in StopRefreshTimer.
		/// </summary>
		private object timerLock = new object();

		public SupportPanel()
		{
			InitializeComponent();
			// Both text boxes get the same resolved language, so WPF spell checking uses that
			// dictionary for their contents.
			this.SubjectBox.Language = XmlLanguage.GetLanguage(StringResolver.GetString(-646519187));
			this.DescriptionBox.Language = XmlLanguage.GetLanguage(StringResolver.GetString(-646519187));
		}

		internal async void LoadAsync()
		{
			// Adds TLS 1.1 and 1.2 to the protocols already enabled, before any web request in
			// this class is made.
			ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
			PluginHost winFormsHost = new PluginHost(VersionHelper.PlatformType.WinForms);
			PluginHost wpfHost = new PluginHost(VersionHelper.PlatformType.WPF);
			winFormsHost.Initialize();
			wpfHost.Initialize();
			this.accountState = AccountState.Default;
			TextBoxHelper.SetWatermark(this.MajorVersionBox, string.Concat(StringResolver.GetString(-646518157), PluginHost.PluginFolderName));
			TextBoxHelper.SetWatermark(this.BuildVersionBox, StringResolver.GetString(-646518169));
			// accountState starts at Default. NotLoaded means neither host reports loaded.
			// BothEnabled is checked second, so it wins even if NotLoaded was just set.
			if (!winFormsHost.GetIsLoaded() && !wpfHost.GetIsLoaded())
			{
				this.accountState = AccountState.NotLoaded;
			}
			if (winFormsHost.GetIsEnabled() && wpfHost.GetIsEnabled())
			{
				this.accountState = AccountState.BothEnabled;
			}
			if (this.accountState != AccountState.Default)
			{
				// When the state is not Default, the version and config path still come from a
				// host. The WinForms host is tried first, and the WPF host only when the first has
				// no version.
				PluginHost host = null;
				if (winFormsHost.Version != null)
				{
					host = winFormsHost;
				}
				else if (wpfHost.Version != null)
				{
					host = wpfHost;
				}
				if (host != null)
				{
					this.ShowVersion(host.Version);
					this.configPath = host.GetConfigPath();
				}
			}
			// Each host with a non-empty status adds one entry, and a valid key in the license box
			// adds another. With none added, ShowNotice later shows the no-account panel.
			this.AccountCombo.Items.Clear();
			if (!string.IsNullOrEmpty(winFormsHost.GetStatus()))
			{
				this.AccountCombo.Items.Add(winFormsHost.GetStatus());
				if (winFormsHost.Version != null)
				{
					this.NameBox.Text = winFormsHost.GetLastError();
					this.ShowVersion(winFormsHost.Version);
				}
			}
			if (!string.IsNullOrEmpty(wpfHost.GetStatus()))
			{
				this.AccountCombo.Items.Add(wpfHost.GetStatus());
				// The WPF host fills name and version only when the major version box is still
				// empty, so a WinForms version found above takes precedence.
				if (wpfHost.Version != null && string.IsNullOrEmpty(this.MajorVersionBox.Text))
				{
					this.NameBox.Text = wpfHost.GetLastError();
					this.ShowVersion(wpfHost.Version);
				}
			}
			if (VersionHelper.IsValidProductKey(this.LicenseKeyBox.Text))
			{
				this.AccountCombo.Items.Add(this.LicenseKeyBox.Text);
			}
			this.AccountCombo.SelectedIndex = 0;
			// Stored values are read as name, email and collaborators in that order, matching what
			// SaveContactDetails writes. The user lookup then colours the email box and sets the
			// user buttons.
			List<string> storedValues = VersionHelper.ReadRegistryValues();
			if (storedValues.Count > 0)
			{
				this.NameBox.Text = storedValues[0];
				this.EmailBox.Text = storedValues[1];
				this.CollaboratorsBox.Text = storedValues[2];
				await this.FindUserAsync(false);
			}
			// The check runs silently here. Its status text is passed to ShowNotice, which
			// displays it only in the Expired notice.
			Tuple<bool, string> licenseResult = await this.CheckLicenseAsync(false, false);
			this.ShowNotice(licenseResult.Item2);
			if (string.IsNullOrEmpty(this.EmailBox.Text))
			{
				this.EmailBox.Focus();
			}
			else if (string.IsNullOrEmpty(this.NameBox.Text))
			{
				this.NameBox.Focus();
			}
			else
			{
				this.SubjectBox.Focus();
			}
			// Tab order is chained from the subject box, so tabbing runs subject, collaborators,
			// description, submit.
			this.CollaboratorsBox.TabIndex = this.SubjectBox.TabIndex + 1;
			this.DescriptionBox.TabIndex = this.CollaboratorsBox.TabIndex + 1;
			this.SubmitButton.TabIndex = this.DescriptionBox.TabIndex + 1;
			// Set last, after the form is filled, so timer-driven saves cannot overwrite stored
			// details or the draft with empty fields.
			this.IsReady = true;
		}

		/// <summary>
		/// Splits the version across two boxes: major in the major box text, minor in its Tag (read
		/// back by the report link), and build in the build box.
		/// </summary>
		private void ShowVersion(Version version)
		{
			this.MajorVersionBox.Text = version.Major.ToString();
			this.MajorVersionBox.Tag = version.Minor.ToString();
			this.BuildVersionBox.Text = version.Build.ToString();
		}

		/// <summary>
		/// Builds the notice block. The NotLoaded and BothEnabled account states take precedence,
		/// and the Expired license notice appears only when the account state is Default. The
		/// status label is filled only in the Expired case.
		/// </summary>
		private void ShowNotice(string status)
		{
			this.MessageText.Inlines.Clear();
			this.MessageLabel.Content = string.Empty;
			if (this.accountState == AccountState.NotLoaded)
			{
				this.MessageText.Inlines.Add(StringResolver.GetString(-646519233));
				this.MessageText.Inlines.Add(new LineBreak());
				this.MessageText.Inlines.Add(new LineBreak());
				this.MessageText.Inlines.Add(StringResolver.GetString(-646520364));
				this.MessageText.Inlines.Add(new LineBreak());
				this.MessageText.Inlines.Add(StringResolver.GetString(-646520431));
				Hyperlink reportLink = new Hyperlink();
				reportLink.Inlines.Add(new Run(StringResolver.GetString(-646520438)));
				reportLink.Click += new RoutedEventHandler(this.OnReportLinkClick);
				this.MessageText.Inlines.Add(reportLink);
				this.MessageActions.Visibility = Visibility.Visible;
			}
			else if (this.accountState == AccountState.BothEnabled)
			{
				this.MessageText.Inlines.Add(StringResolver.GetString(-646520416));
				this.MessageText.Inlines.Add(new LineBreak());
				this.MessageText.Inlines.Add(new LineBreak());
				this.MessageText.Inlines.Add(StringResolver.GetString(-646520502));
				this.MessageText.Inlines.Add(new LineBreak());
				this.MessageText.Inlines.Add(new LineBreak());
				this.MessageText.Inlines.Add(StringResolver.GetString(-646520564));
				Hyperlink helpLink = new Hyperlink();
				helpLink.Inlines.Add(new Run(StringResolver.GetString(-646520535)));
				helpLink.Click += new RoutedEventHandler(this.OnHelpLinkClick);
				this.MessageText.Inlines.Add(helpLink);
				this.MessageText.Inlines.Add(StringResolver.GetString(-646517516));
				this.MessageActions.Visibility = Visibility.Visible;
			}
			else if (this.mode == PanelMode.Expired)
			{
				this.MessageText.Inlines.Add(StringResolver.GetString(-646520637));
				this.MessageText.Inlines.Add(new LineBreak());
				this.MessageText.Inlines.Add(new LineBreak());
				this.MessageText.Inlines.Add(StringResolver.GetString(-646520602));
				this.MessageText.Inlines.Add(new LineBreak());
				this.MessageText.Inlines.Add(StringResolver.GetString(-646520651));
				this.MessageText.Inlines.Add(new LineBreak());
				this.MessageText.Inlines.Add(new LineBreak());
				this.MessageText.Inlines.Add(StringResolver.GetString(-646520741));
				Hyperlink renewLink = new Hyperlink();
				renewLink.Inlines.Add(new Run(StringResolver.GetString(-646520709)));
				renewLink.Click += new RoutedEventHandler(this.OnRenewLinkClick);
				this.MessageText.Inlines.Add(renewLink);
				this.MessageText.Inlines.Add(StringResolver.GetString(-646520725));
				Hyperlink contactLink = new Hyperlink();
				contactLink.Inlines.Add(new Run(StringResolver.GetString(-646520818)));
				contactLink.Click += new RoutedEventHandler(this.OnContactLinkClick);
				this.MessageText.Inlines.Add(contactLink);
				this.MessageText.Inlines.Add(StringResolver.GetString(-646517516));
				this.MessageLabel.Content = status;
			}
			// The account combo decides which panel is visible. With no account the refresh timer
			// is stopped. Otherwise the saved draft is restored before periodic saving starts.
			if (!this.AccountCombo.HasItems)
			{
				this.NoAccountPanel.Visibility = Visibility.Visible;
				this.AccountPanel.Visibility = Visibility.Collapsed;
				this.StopRefreshTimer();
				return;
			}
			this.NoAccountPanel.Visibility = Visibility.Collapsed;
			this.AccountPanel.Visibility = Visibility.Visible;
			this.LoadDraft();
			this.StartRefreshTimer();
		}

		private void OnReportLinkClick(object sender, RoutedEventArgs e)
		{
			// Fills a resolved template with the config path, major, minor (from the Tag) and
			// build version. It appends the result to a resolved prefix and passes it to
			// Process.Start.
			string text = string.Format(StringResolver.GetString(-646520773), new object[]
			{
				this.configPath,
				this.MajorVersionBox.Text,
				this.MajorVersionBox.Tag,
				this.BuildVersionBox.Text
			});
			Process.Start(StringResolver.GetString(-646519864) + text);
		}

		private void OnHelpLinkClick(object sender, RoutedEventArgs e)
		{
			Process.Start(StringResolver.GetString(-646519917));
		}

		private void OnRenewLinkClick(object sender, RoutedEventArgs e)
		{
			SupportPanel.OpenRenewalPage();
		}

		private static void OpenRenewalPage()
		{
			Process.Start(StringResolver.GetString(-646519873));
		}

		private void OnContactLinkClick(object sender, RoutedEventArgs e)
		{
			Process.Start(StringResolver.GetString(-646519976));
		}

		/// <summary>
		/// Updates the status line and recomputes whether submitting is allowed. revertToOldStatus
		/// true saves the current text and brush before showing status, false restores the saved
		/// pair afterwards, and null does neither. A null or empty status leaves the text
		/// unchanged.
		/// </summary>
		private void SetStatus(string status, bool? revertToOldStatus, MessageKind foregroundType)
		{
			// Drops the first hyperlink (the retry link added at the end of a previous call) so it
			// is not duplicated.
			this.StatusText.Inlines.Remove(this.StatusText.Inlines.Where(new Func<Inline, bool>(SupportPanel.IsStatusLink)).FirstOrDefault<Inline>());
			if (revertToOldStatus.HasValue && revertToOldStatus.Value)
			{
				this.previousStatusText = this.StatusText.Text;
				this.previousStatusBrush = this.StatusText.Foreground;
			}
			if (!string.IsNullOrEmpty(status))
			{
				this.StatusText.Text = status;
				switch (foregroundType)
				{
					case MessageKind.Success:
						// A valid license whose owner is missing or differs from the email is
						// shown in orange instead of green.
						if (this.mode == PanelMode.NoOwner || this.mode == PanelMode.OwnerMismatch)
						{
							this.StatusText.Foreground = Brushes.Orange;
						}
						else
						{
							this.StatusText.Foreground = Brushes.Green;
						}
						break;
					case MessageKind.Error:
					case MessageKind.Timeout:
						this.StatusText.Foreground = Brushes.Red;
						break;
					default:
						this.StatusText.Foreground = Brushes.Black;
						break;
				}
			}
			if (revertToOldStatus.HasValue && !revertToOldStatus.Value)
			{
				this.StatusText.Text = this.previousStatusText;
				this.StatusText.Foreground = this.previousStatusBrush;
			}
			// The detail run starts on a new line only when there is main status text above it.
			this.StatusDetailRun.Text = string.Empty;
			if (!string.IsNullOrEmpty(this.StatusText.Text))
			{
				this.StatusDetailRun.Text += Environment.NewLine;
			}
			// Disabled by default. Only GracePeriod and the modes that fall into default (Valid,
			// NoOwner, OwnerMismatch) can re-enable it, and only when not submitting and all
			// required fields are filled.
			this.SubmitButton.IsEnabled = false;
			switch (this.mode)
			{
				case PanelMode.GracePeriod:
					this.StatusDetailRun.Text += StringResolver.GetString(-646519966);
					if (!this.isSubmitting)
					{
						this.SubmitButton.IsEnabled = this.HasRequiredFields(false);
					}
					break;
				case PanelMode.Expired:
					this.StatusDetailRun.Text += StringResolver.GetString(-646520042);
					break;
				case PanelMode.Offline:
					this.StatusDetailRun.Text += SupportPanel.SupportUrl;
					break;
				case PanelMode.Unverified:
					break;
				default:
					this.StatusDetailRun.Text = string.Empty;
					if (!this.isSubmitting)
					{
						this.SubmitButton.IsEnabled = this.HasRequiredFields(false);
					}
					break;
			}
			// The retry link is left off while a temporary status (true) is shown. It is added
			// after a restore or a plain update.
			if (!revertToOldStatus.HasValue || !revertToOldStatus.Value)
			{
				this.StatusText.Inlines.Add(this.RetryLink);
			}
			// Pumps pending Windows messages so the new status paints before a following blocking
			// call, such as the synchronous license request, starts.
			System.Windows.Forms.Application.DoEvents();
		}

		private static bool IsStatusLink(Inline inline)
		{
			return inline is Hyperlink;
		}

		private string GetLicenseKey()
		{
			// Upper-casing makes keys that differ only in letter case count as the same key for
			// the cache and the request.
			return this.AccountCombo.Text.ToUpper();
		}

		/// <summary>
		/// Validates the selected key, returns (valid, status text) and sets mode. An empty key
		/// skips all network work and returns (false, empty). A repeated key returns the cached
		/// pair unless the last result was Offline, or a forced recheck follows an owner-dependent
		/// result.
		/// </summary>
		private async Task<Tuple<bool, string>> CheckLicenseAsync(bool showMessages, bool forceRecheck)
		{
			bool isConnected = true;
			string licenseKey = this.GetLicenseKey();
			string status = string.Empty;
			MessageKind kind = MessageKind.Info;
			bool isValid = false;
			DateTime expiry = DateTime.Now;
			PanelMode ownerMode = PanelMode.Valid;
			if (!string.IsNullOrEmpty(licenseKey))
			{
				if (this.lastLicenseKey.Equals(licenseKey) && this.mode != PanelMode.Offline)
				{
					// forceRecheck matters only for Valid, NoOwner and OwnerMismatch, since those
					// depend on the email box. OnEmailLostFocus passes true, so a changed email
					// re-evaluates ownership.
					if (!forceRecheck || this.mode != PanelMode.Valid && this.mode != PanelMode.NoOwner && this.mode != PanelMode.OwnerMismatch)
					{
						return new Tuple<bool, string>(this.lastLicenseValid, this.lastLicenseStatus);
					}
				}
				// Mode is reset to Unverified before the request, which also disables submit while
				// the check runs.
				this.mode = PanelMode.Unverified;
				this.SetStatus(StringResolver.GetString(-646517220), true, MessageKind.Info);
				isConnected = await this.CheckConnectionAsync(showMessages);
				if (isConnected)
				{
					WebRequest request = WebRequest.Create(string.Concat(StringResolver.GetString(-646517185), licenseKey));
					request.Timeout = this.requestTimeout;
					try
					{
						string response;
						using (WebResponse webResponse = request.GetResponse())
						{
							using (Stream stream = webResponse.GetResponseStream())
							{
								using (StreamReader reader = new StreamReader(stream))
								{
									response = reader.ReadToEnd();
								}
							}
						}
						// Response fields are separated by '|'. Field 0 is the verdict, field 1
						// the start date (or the error text when invalid), field 4 a month count
						// and field 5 the owner.
						string[] parts = response.Split(new char[] { '|' });
						isValid = parts[0].Equals(StringResolver.GetString(-646518280), StringComparison.InvariantCultureIgnoreCase);
						if (isValid)
						{
							string[] dateParts = parts[1].Split(new char[] { ',' });
							int months = Convert.ToInt32(parts[4]);
							// The date field is month,day,year. For example, month 3 and day 15
							// with a month count of 12 give the 15th of March one year later, with
							// the time of day dropped.
							expiry = new DateTime(Convert.ToInt32(dateParts[2]), Convert.ToInt32(dateParts[0]), Convert.ToInt32(dateParts[1])).AddMonths(months).Date;
							this.licenseOwner = parts[5];
							// An owner equal to a resolved marker is treated as no owner, which
							// leads to NoOwner mode.
							if (this.licenseOwner.Equals(StringResolver.GetString(-646518294), StringComparison.InvariantCultureIgnoreCase))
							{
								this.licenseOwner = null;
							}
							if (expiry < DateTime.Today)
							{
								status = string.Concat(StringResolver.GetString(-646518383), this.FormatDate(expiry));
								kind = MessageKind.Error;
							}
							else
							{
								status = string.Concat(StringResolver.GetString(-646518344), this.FormatDate(expiry));
								kind = MessageKind.Success;
								if (this.licenseOwner == null)
								{
									ownerMode = PanelMode.NoOwner;
								}
								else if (!this.EmailBox.Text.Equals(this.licenseOwner, StringComparison.InvariantCultureIgnoreCase))
								{
									ownerMode = PanelMode.OwnerMismatch;
								}
								switch (ownerMode)
								{
									case PanelMode.NoOwner:
										status = string.Concat(new string[] { status, Environment.NewLine, StringResolver.GetString(-646518452), Environment.NewLine, StringResolver.GetString(-646518465) });
										break;
									case PanelMode.OwnerMismatch:
										status = string.Concat(new string[] { status, Environment.NewLine, StringResolver.GetString(-646518553), Environment.NewLine, StringResolver.GetString(-646518693) });
										break;
								}
							}
						}
						else
						{
							status = parts[1];
							kind = MessageKind.Error;
						}
					}
					catch (WebException ex)
					{
						// An HTTP error body is read and its status code logged, then the status
						// becomes a resolved fixed message. A timeout later gives Offline mode and
						// other failures Unverified. showMessages is forced on so an alert
						// appears.
						using (WebResponse errorResponse = ex.Response)
						{
							HttpWebResponse httpResponse = (HttpWebResponse)errorResponse;
							if (httpResponse != null)
							{
								Console.WriteLine(StringResolver.GetString(-646517819), httpResponse.StatusCode);
								using (Stream stream = errorResponse.GetResponseStream())
								{
									using (StreamReader reader = new StreamReader(stream))
									{
										status = reader.ReadToEnd();
									}
								}
							}
							else
							{
								status = ex.Message;
							}
						}
						isValid = false;
						status = StringResolver.GetString(-646517761);
						if (ex.Status == WebExceptionStatus.Timeout)
						{
							kind = MessageKind.Timeout;
						}
						else
						{
							kind = MessageKind.Error;
						}
						showMessages = true;
					}
					// Mode follows from the outcome. With the expiry ten days past the license is
					// in GracePeriod, and forty days past it is Expired (over 30 days). An
					// unexpired license takes the owner mode found above.
					if (!isValid)
					{
						if (kind == MessageKind.Timeout)
						{
							this.mode = PanelMode.Offline;
						}
						else
						{
							this.mode = PanelMode.Unverified;
						}
					}
					else if (DateTime.Today > expiry.AddDays(30d).Date)
					{
						this.mode = PanelMode.Expired;
					}
					else if (DateTime.Today > expiry.Date)
					{
						this.mode = PanelMode.GracePeriod;
					}
					else
					{
						this.mode = ownerMode;
					}
				}
				else
				{
					// A failed probe sets a service-unreachable status and Offline mode, which
					// makes the next check with this key query again.
					status = string.Concat(StringResolver.GetString(-646517863), Environment.NewLine, StringResolver.GetString(-646517847));
					kind = MessageKind.Timeout;
					this.mode = PanelMode.Offline;
				}
			}
			this.SetStatus(status, null, kind);
			// Alerts appear only when connected. A failed probe has already shown its own dialog
			// if showMessages was set.
			if (showMessages & isConnected)
			{
				this.ShowLicenseAlert(status);
			}
			// The cache is written even for empty keys and offline results. Offline results are
			// rechecked by the guard above.
			this.lastLicenseKey = licenseKey;
			this.lastLicenseValid = isValid;
			this.lastLicenseStatus = status;
			return new Tuple<bool, string>(isValid, status);
		}

		/// <summary>
		/// Fire-and-forget alert chosen by mode: a fixed text for GracePeriod, the status (or a
		/// fallback) for Unverified, and the connection dialog for Offline. Other modes show
		/// nothing.
		/// </summary>
		private async void ShowLicenseAlert(string status)
		{
			string message = status;
			switch (this.mode)
			{
				case PanelMode.GracePeriod:
					message = StringResolver.GetString(-646519488);
					await VersionHelper.ShowMessageAsync(message, StringResolver.GetString(-646519518), MessageDialogStyle.Affirmative, null, MessageDialogResult.Affirmative);
					break;
				case PanelMode.Unverified:
					if (string.IsNullOrEmpty(message))
					{
						message = StringResolver.GetString(-646519591);
					}
					await VersionHelper.ShowMessageAsync(message, StringResolver.GetString(-646519690), MessageDialogStyle.Affirmative, null, MessageDialogResult.Affirmative);
					break;
				case PanelMode.Offline:
					this.ShowConnectionError();
					break;
			}
		}

		private string FormatDate(DateTime dt)
		{
			// Abbreviated month name from the current culture, then day and year, placed in a
			// resolved template.
			return string.Format(StringResolver.GetString(-646520040), DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(dt.Month), dt.Day, dt.Year);
		}

		/// <summary>
		/// Creates a help-desk user only when the email lookup finds none. Afterwards the status is
		/// restored and the lookup repeated, so the buttons and email colour reflect the new
		/// account.
		/// </summary>
		private async void OnCreateUserClick(object sender, RoutedEventArgs e)
		{
			if (await this.FindUserAsync(false) > 0L)
			{
				return;
			}
			this.SetStatus(StringResolver.GetString(-646517907), true, MessageKind.Info);
			User user = new User
			{
				Name = this.NameBox.Text,
				Email = this.EmailBox.Text,
				Role = StringResolver.GetString(-646518012),
				Verified = false,
				Notes = StringResolver.GetString(-646517961)
			};
			try
			{
				try
				{
					long? userId = (await this.zendesk.Users.CreateUserAsync(user)).User.Id;
					// A missing or non-positive id is reported in a failure dialog rather than
					// thrown.
					if ((userId ?? 0L) > 0L)
					{
						await VersionHelper.ShowMessageAsync(StringResolver.GetString(-646518057), StringResolver.GetString(-646518280), MessageDialogStyle.Affirmative, null, MessageDialogResult.Affirmative);
					}
					else
					{
						await VersionHelper.ShowMessageAsync(StringResolver.GetString(-646518034), StringResolver.GetString(-646518207), MessageDialogStyle.Affirmative, null, MessageDialogResult.Affirmative);
					}
				}
				catch (Exception ex)
				{
					await VersionHelper.ShowMessageAsync(ex.Message, StringResolver.GetString(-646524560), MessageDialogStyle.Affirmative, null, MessageDialogResult.Affirmative);
				}
			}
			finally
			{
				this.SetStatus(null, false, MessageKind.Info);
				await this.FindUserAsync(false);
			}
		}

		private async void OnOpenUserClick(object sender, RoutedEventArgs e)
		{
			// The link is opened only when the user exists. Passing true shows a dialog otherwise.
			if (await this.FindUserAsync(true) > 0L)
			{
				Process.Start(StringResolver.GetString(-646518250));
			}
		}

		/// <summary>
		/// Lookup first, then a forced license recheck, because the owner comparison reads the
		/// email box that the lookup may rewrite.
		/// </summary>
		private async void OnEmailLostFocus(object sender, RoutedEventArgs e)
		{
			await this.FindUserAsync(false);
			await this.CheckLicenseAsync(false, true);
		}

		/// <summary>
		/// Searches users by the email text and returns the first match's id. It returns -1 when
		/// the email is invalid, there is no connection or match, or the search throws. A match
		/// also overwrites the name and email boxes with the stored values.
		/// </summary>
		private async Task<long> FindUserAsync(bool showFailureMessage)
		{
			this.SetStatus(StringResolver.GetString(-646517902), true, MessageKind.Info);
			long userId = -1L;
			bool isConnected = true;
			bool searchFailed = false;
			bool isValidEmail = VersionHelper.IsValidEmail(this.EmailBox.Text);
			if (isValidEmail)
			{
				isConnected = await this.CheckConnectionAsync(showFailureMessage);
				if (isConnected)
				{
					try
					{
						GroupUserResponse response = await this.zendesk.Users.SearchByEmailAsync(this.EmailBox.Text);
						if (response.Count > 0L)
						{
							User user = response.Users.FirstOrDefault<User>();
							this.NameBox.Text = user.Name;
							this.EmailBox.Text = user.Email;
							userId = user.Id.HasValue ? user.Id.Value : -1L;
						}
					}
					catch (Exception ex)
					{
						userId = -1L;
						searchFailed = true;
						if (showFailureMessage)
						{
							await VersionHelper.ShowMessageAsync(ex.Message, StringResolver.GetString(-646524560), MessageDialogStyle.Affirmative, null, MessageDialogResult.Affirmative);
						}
					}
				}
			}
			this.OpenUserButton.IsEnabled = userId > 0L;
			// Create is offered only for a well-formed email that produced no match, not after a
			// failed search. After a failed connection it is also enabled, since userId stays -1.
			this.CreateUserButton.IsEnabled = isValidEmail && userId == -1L && !searchFailed;
			if (userId > 0L)
			{
				this.EmailBox.Background = Brushes.LightGreen;
			}
			else
			{
				// Unmatched emails get a red background. The not-found dialog is shown when asked,
				// unless the connection failed or the search threw; an invalid email also reaches
				// it.
				this.EmailBox.Background = new SolidColorBrush(Color.FromRgb(245, 126, 133));
				if (showFailureMessage & isConnected & !searchFailed)
				{
					this.ShowUserNotFound();
				}
			}
			this.SetStatus(null, false, MessageKind.Info);
			return userId;
		}

		private async void ShowUserNotFound()
		{
			await VersionHelper.ShowMessageAsync(StringResolver.GetString(-646519699), StringResolver.GetString(-646519753), MessageDialogStyle.Affirmative, null, MessageDialogResult.Affirmative);
		}

		private void OnMajorVersionLostFocus(object sender, RoutedEventArgs e)
		{
			// Leaving a version box recomputes the submit button through SetStatus without
			// changing the status text.
			this.SetStatus(null, null, MessageKind.Info);
		}

		private void OnBuildVersionLostFocus(object sender, RoutedEventArgs e)
		{
			this.SetStatus(null, null, MessageKind.Info);
		}

		private void OnMajorVersionPreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			SupportPanel.AcceptDigitsOnly(e);
		}

		private void OnBuildVersionPreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			SupportPanel.AcceptDigitsOnly(e);
		}

		/// <summary>
		/// Sets Handled when the typed text matches the resolved pattern, which discards that
		/// input. Text that does not match is inserted.
		/// </summary>
		private static void AcceptDigitsOnly(TextCompositionEventArgs e)
		{
			Regex regex = new Regex(StringResolver.GetString(-646520009));
			e.Handled = regex.IsMatch(e.Text);
		}

		private async void OnAccountSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Changing the account reruns the license check silently. The cache answers at once
			// when the key is unchanged.
			await this.CheckLicenseAsync(false, false);
			e.Handled = true;
		}

		private async void OnAccountLostFocus(object sender, RoutedEventArgs e)
		{
			await this.CheckLicenseAsync(false, false);
		}

		/// <summary>
		/// Files are added one at a time. The first rejected file stops the loop with a single
		/// dialog and leaves earlier files attached.
		/// </summary>
		private async void OnAddAttachmentClick(object sender, RoutedEventArgs e)
		{
			using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
			{
				dialog.CheckFileExists = true;
				dialog.Multiselect = true;
				if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					foreach (string fileName in dialog.FileNames)
					{
						if (!this.Attachments.TryAddAttachment(new FileInfo(fileName)))
						{
							await VersionHelper.ShowMessageAsync(StringResolver.GetString(-646517023), StringResolver.GetString(-646517134), MessageDialogStyle.Affirmative, null, MessageDialogResult.Affirmative);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Submission runs in order: required fields, user lookup, license check, attachment
		/// confirmation, uploads, then ticket creation. Each early exit clears isSubmitting, and
		/// the finally block clears it for the rest.
		/// </summary>
		private async void OnSubmitClick(object sender, RoutedEventArgs e)
		{
			if (!this.HasRequiredFields(true))
			{
				return;
			}
			this.isSubmitting = true;
			long requesterId = await this.FindUserAsync(true);
			if (requesterId == -1L)
			{
				this.isSubmitting = false;
				return;
			}
			if (!(await this.CheckLicenseAsync(true, false)).Item1)
			{
				this.isSubmitting = false;
				return;
			}
			List<FileInfo> attachments = this.Attachments.GetAttachments();
			// When the description contains a resolved phrase but nothing is attached, the user is
			// asked to confirm. The default and a negative answer both cancel.
			if (this.DescriptionBox.Text.Contains(StringResolver.GetString(-646519776)) && attachments.Count == 0)
			{
				MessageDialogResult answer = await VersionHelper.ShowMessageAsync(string.Concat(StringResolver.GetString(-646518827), Environment.NewLine, StringResolver.GetString(-646518812)), StringResolver.GetString(-646518893), MessageDialogStyle.AffirmativeAndNegative, null, MessageDialogResult.Negative);
				if (answer == MessageDialogResult.Negative)
				{
					this.isSubmitting = false;
					return;
				}
			}
			// Each upload returns a token, and these tokens go on the ticket comment so the files
			// appear with it.
			List<string> uploadTokens = new List<string>();
			try
			{
				try
				{
					this.SetStatus(StringResolver.GetString(-646518903), true, MessageKind.Info);
					foreach (FileInfo file in attachments)
					{
						Upload upload = await this.zendesk.Attachments.UploadAttachmentAsync(new ZenFile
						{
							ContentType = MimeMapping.GetMimeMapping(file.FullName),
							FileName = file.Name,
							FileData = File.ReadAllBytes(file.FullName)
						}, string.Empty, null);
						uploadTokens.Add(upload.Token);
					}
					// The first switch adds a tag for GracePeriod/Expired or for Unverified. The
					// second adds an owner tag, so at most one tag from each group is added.
					List<string> tags = new List<string> { StringResolver.GetString(-646518866) };
					switch (this.mode)
					{
						case PanelMode.GracePeriod:
						case PanelMode.Expired:
							tags.Add(StringResolver.GetString(-646518947));
							break;
						case PanelMode.Unverified:
							tags.Add(StringResolver.GetString(-646518961));
							break;
					}
					switch (this.mode)
					{
						case PanelMode.NoOwner:
							tags.Add(StringResolver.GetString(-646518927));
							break;
						case PanelMode.OwnerMismatch:
							tags.Add(StringResolver.GetString(-646518929));
							break;
					}
					Ticket ticket = new Ticket
					{
						RequesterId = requesterId,
						Subject = this.SubjectBox.Text,
						Tags = tags,
						Comment = new Comment
						{
							Body = this.DescriptionBox.Text,
							Public = true,
							Uploads = uploadTokens
						}
					};
					// Splitting on comma, semicolon and space yields empty pieces where separators
					// run together. The email check drops them along with any other invalid
					// entries.
					ticket.CollaboratorEmails = this.CollaboratorsBox.Text.Split(new char[] { ',', ';', ' ' }).Where(new Func<string, bool>(SupportPanel.IsCollaboratorAddress)).ToList<string>();
					CustomField licenseField = new CustomField { Id = 446761L, Value = this.GetLicenseKey() };
					int majorVersion;
					CustomField versionField;
					// Major versions from 13 to 2019 and non-numbers abort with an exception
					// caught below. Versions below 13 get a resolved suffix, and 2020 and above
					// are sent as typed. For example, 7 is sent with the suffix and 2021
					// unchanged.
					if (int.TryParse(this.MajorVersionBox.Text, out majorVersion))
					{
						if (majorVersion > 12 && majorVersion < 2020)
						{
							throw new Exception(StringResolver.GetString(-646519013));
						}
						versionField = new CustomField { Id = 446776L, Value = majorVersion < 2020 ? string.Concat(this.MajorVersionBox.Text, StringResolver.GetString(-646518990)) : this.MajorVersionBox.Text };
					}
					else
					{
						throw new Exception(StringResolver.GetString(-646519013));
					}
					CustomField buildField = new CustomField { Id = 23821478L, Value = this.BuildVersionBox.Text };
					ticket.CustomFields = new List<CustomField> { licenseField, versionField, buildField };
					IndividualTicketResponse response = await this.zendesk.Tickets.CreateTicketAsync(ticket);
					await VersionHelper.ShowMessageAsync(string.Format(StringResolver.GetString(-646518982), response.Ticket.Id), StringResolver.GetString(-646519150), MessageDialogStyle.Affirmative, null, MessageDialogResult.Affirmative);
					// After success the subject, description, attachments and draft file are
					// cleared. Contact details stay for the next ticket.
					this.SubjectBox.Text = string.Empty;
					this.DescriptionBox.Text = string.Empty;
					this.Attachments.Clear();
					this.DeleteDraft();
					this.SubjectBox.Focus();
				}
				catch (Exception ex)
				{
					string message = ex.Message;
					// The dialog shows at most the first 300 characters of the error message.
					await VersionHelper.ShowMessageAsync(message.Substring(0, message.Length > 300 ? 300 : message.Length), StringResolver.GetString(-646523113), MessageDialogStyle.Affirmative, null, MessageDialogResult.Affirmative);
				}
			}
			finally
			{
				// Contact details are saved whatever the outcome. The status is restored after
				// isSubmitting is cleared, so the button state is recomputed without the submit
				// lock.
				this.SaveContactDetails();
				this.isSubmitting = false;
				this.SetStatus(null, false, MessageKind.Info);
			}
		}

		private static bool IsCollaboratorAddress(string address)
		{
			return VersionHelper.IsValidEmail(address);
		}

		/// <summary>
		/// Writes name, email and collaborators in the order LoadAsync reads them back.
		/// </summary>
		private void SaveContactDetails()
		{
			if (!this.IsReady)
			{
				return;
			}
			VersionHelper.WriteRegistryValues(new List<string>
			{
				this.NameBox.Text,
				this.EmailBox.Text,
				this.CollaboratorsBox.Text
			});
		}

		/// <summary>
		/// Whitespace-only text counts as filled, since only empty strings fail the test.
		/// </summary>
		private bool HasRequiredFields(bool showMessage)
		{
			bool result;
			if (string.IsNullOrEmpty(this.NameBox.Text) || string.IsNullOrEmpty(this.EmailBox.Text) || string.IsNullOrEmpty(this.SubjectBox.Text) || string.IsNullOrEmpty(this.DescriptionBox.Text) || string.IsNullOrEmpty(this.MajorVersionBox.Text) || string.IsNullOrEmpty(this.BuildVersionBox.Text) || string.IsNullOrEmpty(this.GetLicenseKey()))
			{
				if (showMessage)
				{
					this.ShowMissingFieldsMessage();
				}
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		private async void ShowMissingFieldsMessage()
		{
			await VersionHelper.ShowMessageAsync(StringResolver.GetString(-646519300), StringResolver.GetString(-646519386), MessageDialogStyle.Affirmative, null, MessageDialogResult.Affirmative);
		}

		private void OnStatusLinkClick(object sender, RoutedEventArgs e)
		{
			// GracePeriod and Expired open the renewal page and Offline opens the support address.
			// Other modes ignore the click.
			if (this.mode != PanelMode.GracePeriod && this.mode != PanelMode.Expired)
			{
				if (this.mode != PanelMode.Offline)
				{
					return;
				}
			}
			else
			{
				SupportPanel.OpenRenewalPage();
				return;
			}
			Process.Start(SupportPanel.SupportUrl);
		}

		/// <summary>
		/// Sends a request to the support address on a thread-pool thread so the UI stays
		/// responsive. Any exception, including a timeout after requestTimeout milliseconds or an
		/// HTTP error status, counts as offline.
		/// </summary>
		private async Task<bool> CheckConnectionAsync(bool showFailureMessage)
		{
			try
			{
				WebRequest request = WebRequest.Create(SupportPanel.SupportUrl);
				request.Timeout = this.requestTimeout;
				await Task.Run(() => SupportPanel.ProbeConnection(request));
				return true;
			}
			catch
			{
				if (showFailureMessage)
				{
					this.ShowConnectionError();
				}
				return false;
			}
		}

		/// <summary>
		/// An unreachable address throws here, which the caller counts as offline.
		/// </summary>
		private static void ProbeConnection(WebRequest request)
		{
			// Closing the response releases the connection without reading its body.
			request.GetResponse().Close();
		}

		private async void ShowConnectionError()
		{
			// Callers do not await this, so the dialog can appear after the calling check has
			// returned.
			await VersionHelper.ShowMessageAsync(StringResolver.GetString(-646517863) + Environment.NewLine + StringResolver.GetString(-646518238) + SupportPanel.SupportUrl + StringResolver.GetString(-646517516), StringResolver.GetString(-646519344), MessageDialogStyle.Affirmative, null, MessageDialogResult.Affirmative);
		}

		private void OnSubjectKeyUp(object sender, KeyEventArgs e)
		{
			this.CollectSuggestions(this.SubjectBox);
		}

		private void OnSubjectTextChanged(object sender, TextChangedEventArgs e)
		{
			this.SearchArticles(false);
		}

		/// <summary>
		/// Suggests help articles for the subject while the description is empty. While typing
		/// (fillSubject false) it searches only when the last character equals a resolved string;
		/// on leaving the subject box it searches unconditionally. A failed probe or search leaves
		/// the current suggestions unchanged.
		/// </summary>
		private async void SearchArticles(bool fillSubject)
		{
			if (string.IsNullOrWhiteSpace(this.SubjectBox.Text) || !string.IsNullOrWhiteSpace(this.DescriptionBox.Text))
			{
				this.SuggestionsPanel.Visibility = Visibility.Collapsed;
				return;
			}
			if (!fillSubject && !this.SubjectBox.Text.Last<char>().ToString().Equals(StringResolver.GetString(-646513721)))
			{
				return;
			}
			if (!await this.CheckConnectionAsync(false))
			{
				return;
			}
			ArticleSearchResults results;
			try
			{
				results = await this.zendesk.HelpCenter.Articles.SearchArticlesForAsync(this.SubjectBox.Text, string.Empty, string.Empty, string.Empty, string.Empty, null, null, null, null, null, null);
			}
			catch
			{
				return;
			}
			// The list is cleared before filling, so results from earlier searches never mix in.
			this.ArticleList.Items.Clear();
			this.SuggestionsPanel.Visibility = results.Count == 0L ? Visibility.Collapsed : Visibility.Visible;
			foreach (Result article in results.Results)
			{
				this.ArticleList.Items.Add(new HyperlinkModel(article.Title, article.HtmlUrl));
			}
		}

		private void OnSubjectContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			this.ShowSpellingSuggestions(this.SubjectBox);
		}

		private void OnSubjectLostFocus(object sender, RoutedEventArgs e)
		{
			this.SetStatus(null, null, MessageKind.Info);
			this.SearchArticles(true);
		}

		private void OnDescriptionKeyUp(object sender, KeyEventArgs e)
		{
			this.CollectSuggestions(this.DescriptionBox);
		}

		private void OnDescriptionContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			this.ShowSpellingSuggestions(this.DescriptionBox);
		}

		private void OnDescriptionTextChanged(object sender, TextChangedEventArgs e)
		{
			// The status is refreshed only when the description turns from empty to non-empty or
			// back, since only that can change the required-fields check. Typing within non-empty
			// text skips it.
			if (this.lastDescription.Length == 0 || this.DescriptionBox.Text.Length == 0)
			{
				if (!this.lastDescription.Equals(this.DescriptionBox.Text))
				{
					this.SetStatus(null, null, MessageKind.Info);
				}
			}
			this.lastDescription = this.DescriptionBox.Text;
			// Clearing the description brings back article suggestions for the subject, and any
			// text hides them.
			if (string.IsNullOrEmpty(this.lastDescription))
			{
				this.SearchArticles(true);
				return;
			}
			this.SuggestionsPanel.Visibility = Visibility.Collapsed;
		}

		private async void OnDescriptionLostFocus(object sender, RoutedEventArgs e)
		{
			// In Offline mode, leaving the description retries the user lookup and the license
			// check.
			if (this.mode == PanelMode.Offline)
			{
				await this.FindUserAsync(false);
				await this.CheckLicenseAsync(false, false);
			}
		}

		/// <summary>
		/// Replaces the stored suggestions with those for the spelling error at the caret, leaving
		/// the list empty when there is none.
		/// </summary>
		private void CollectSuggestions(TextBox textBox)
		{
			int caretIndex = textBox.CaretIndex;
			this.suggestions.Clear();
			SpellingError spellingError = textBox.GetSpellingError(caretIndex);
			if (spellingError != null)
			{
				foreach (string suggestion in spellingError.Suggestions)
				{
					this.suggestions.Add(suggestion);
				}
			}
		}

		/// <summary>
		/// Rebuilds the spelling part of the context menu. Old tagged items are removed first. Then
		/// the separator, the ignore item and each suggestion are inserted at index 0, so the menu
		/// reads suggestions (in reverse), ignore, separator, then the untagged items.
		/// </summary>
		private void ShowSpellingSuggestions(TextBox textBox)
		{
			ContextMenu contextMenu = base.Resources[SupportPanel.SpellcheckMenuKey] as ContextMenu;
			this.RemoveTaggedItems(contextMenu);
			int caretIndex = textBox.CaretIndex;
			SpellingError spellingError = textBox.GetSpellingError(caretIndex);
			if (spellingError != null)
			{
				// The tag marks items added here so RemoveTaggedItems strips them before the next
				// rebuild.
				textBox.ContextMenu.Items.Insert(0, new Separator { Tag = StringResolver.GetString(-646520116) });
				MenuItem ignoreItem = this.CreateMenuItem(StringResolver.GetString(-646520097), EditingCommands.IgnoreSpellingError, textBox);
				ignoreItem.Tag = StringResolver.GetString(-646520116);
				textBox.ContextMenu.Items.Insert(0, ignoreItem);
				foreach (string text in spellingError.Suggestions)
				{
					MenuItem suggestionItem = this.CreateMenuItem(text, EditingCommands.CorrectSpellingError, textBox);
					suggestionItem.Tag = StringResolver.GetString(-646520116);
					textBox.ContextMenu.Items.Insert(0, suggestionItem);
				}
			}
		}

		/// <summary>
		/// The header doubles as the command parameter, which the spelling-correction command uses
		/// as the replacement text.
		/// </summary>
		private MenuItem CreateMenuItem(string header, ICommand command, TextBox textBox)
		{
			return new MenuItem
			{
				Header = header,
				Command = command,
				CommandParameter = header,
				CommandTarget = textBox
			};
		}

		/// <summary>
		/// Removes every item with a non-null Tag. Walking backward keeps the remaining indexes
		/// valid after each removal.
		/// </summary>
		private void RemoveTaggedItems(ContextMenu contextMenu)
		{
			for (int i = contextMenu.Items.Count - 1; i >= 0; i--)
			{
				FrameworkElement item = contextMenu.Items[i] as FrameworkElement;
				if (item != null && item.Tag != null)
				{
					contextMenu.Items.RemoveAt(i);
				}
			}
		}

		private void StartRefreshTimer()
		{
			if (this.refreshTimer == null)
			{
				// The first tick fires at once and then every 10 seconds, on a thread-pool thread.
				// Repeat calls keep the existing timer.
				this.refreshTimer = new Timer(new TimerCallback(this.OnRefreshTimer), null, 0, 10000);
			}
		}

		internal void StopRefreshTimer()
		{
			lock (this.timerLock)
			{
				if (this.refreshTimer != null)
				{
					this.refreshTimer.Dispose();
					this.refreshTimer = null;
				}
				// A final save runs when the timer stops, still under the lock.
				this.Refresh();
			}
		}

		private void OnRefreshTimer(object state)
		{
			// An ObjectDisposedException raised during a tick, as when the dispatcher or control
			// is torn down, is ignored.
			try
			{
				// Ticks arrive off the UI thread, and the save reads controls, so it is marshalled
				// to the dispatcher.
				if (!base.Dispatcher.CheckAccess())
				{
					base.Dispatcher.Invoke(new Action(this.RefreshOnDispatcher));
				}
				else
				{
					this.Refresh();
				}
			}
			catch (ObjectDisposedException)
			{
			}
		}

		/// <summary>
		/// Saves contact details and the draft, but only once loading has finished.
		/// </summary>
		private void Refresh()
		{
			if (!this.IsReady)
			{
				return;
			}
			this.SaveContactDetails();
			this.SaveDraft();
		}

		/// <summary>
		/// Writes the draft file, or deletes it when the description is empty. It returns false
		/// before loading or on any I/O or XML error.
		/// </summary>
		private bool SaveDraft()
		{
			bool result;
			if (!this.IsReady)
			{
				result = false;
			}
			else if (string.IsNullOrEmpty(this.DescriptionBox.Text))
			{
				result = this.DeleteDraft();
			}
			else
			{
				try
				{
					string path = Path.Combine(Path.GetTempPath(), this.draftFileName);
					// A missing file is seeded with a declaration, a timestamp comment and the
					// root element before being loaded as a document.
					if (!File.Exists(path))
					{
						using (Stream stream = File.Open(path, FileMode.Create, FileAccess.Write))
						{
							using (XmlTextWriter xmlTextWriter = new XmlTextWriter(stream, Encoding.ASCII))
							{
								xmlTextWriter.Formatting = Formatting.Indented;
								xmlTextWriter.WriteStartDocument();
								xmlTextWriter.WriteComment(StringResolver.GetString(-646520076) + DateTime.Now.ToString(StringResolver.GetString(-646520095)));
								xmlTextWriter.WriteStartElement(StringResolver.GetString(-646518866));
								xmlTextWriter.Flush();
							}
						}
					}
					XmlDocument xmlDocument = new XmlDocument();
					// A null resolver means Load does not fetch external DTDs or entities the file
					// refers to.
					xmlDocument.XmlResolver = null;
					xmlDocument.Load(path);
					XmlNode xmlNode = xmlDocument.SelectSingleNode(StringResolver.GetString(-646520189));
					XmlNode draftNode = xmlNode.SelectSingleNode(StringResolver.GetString(-646520132));
					if (draftNode == null)
					{
						draftNode = this.GetOrCreateNode(xmlDocument, xmlNode, StringResolver.GetString(-646514174), null);
					}
					// Timestamp, subject, description and attachment paths are overwritten in
					// place on each save, so the file holds one draft.
					this.GetOrCreateNode(xmlDocument, draftNode, StringResolver.GetString(-646520148), DateTime.Now.ToString(StringResolver.GetString(-646520095)));
					this.GetOrCreateNode(xmlDocument, draftNode, StringResolver.GetString(-646520227), this.SubjectBox.Text);
					this.GetOrCreateNode(xmlDocument, draftNode, StringResolver.GetString(-646520241), this.DescriptionBox.Text);
					// Attachment paths are joined with a resolved separator. LoadDraft splits them
					// on '|' and skips paths that no longer exist.
					string text = string.Join<FileInfo>(StringResolver.GetString(-646520195), this.Attachments.GetAttachments());
					this.GetOrCreateNode(xmlDocument, draftNode, StringResolver.GetString(-646520219), text);
					xmlDocument.Save(path);
					result = true;
				}
				catch
				{
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// A missing file counts as success. Only an exception gives false.
		/// </summary>
		private bool DeleteDraft()
		{
			bool result;
			try
			{
				string path = Path.Combine(Path.GetTempPath(), this.draftFileName);
				if (File.Exists(path))
				{
					File.Delete(path);
				}
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Restores subject, description and attachments from the draft node. A missing file counts
		/// as success. A load or lookup error gives false and keeps whatever fields were already
		/// filled.
		/// </summary>
		private bool LoadDraft()
		{
			bool result;
			try
			{
				string path = Path.Combine(Path.GetTempPath(), this.draftFileName);
				if (File.Exists(path))
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.XmlResolver = null;
					xmlDocument.Load(path);
					foreach (XmlNode xmlNode in xmlDocument.SelectSingleNode(StringResolver.GetString(-646520189)).SelectSingleNode(StringResolver.GetString(-646520132)).ChildNodes)
					{
						string name = xmlNode.Name;
						if (name == StringResolver.GetString(-646520227))
						{
							this.SubjectBox.Text = xmlNode.InnerText;
						}
						else if (name == StringResolver.GetString(-646520241))
						{
							this.DescriptionBox.Text = xmlNode.InnerText;
						}
						else if (name == StringResolver.GetString(-646520219))
						{
							this.Attachments.Clear();
							foreach (string text in xmlNode.InnerText.Split(new char[] { '|' }))
							{
								if (File.Exists(text))
								{
									this.Attachments.TryAddAttachment(new FileInfo(text));
								}
							}
						}
					}
				}
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Looks the element up across the document using a resolved path prefix plus tagName, and
		/// creates it under parent when absent. Text is written only when non-null, so passing null
		/// just finds or creates the node.
		/// </summary>
		private XmlNode GetOrCreateNode(XmlDocument xmlDocument, XmlNode parent, string tagName, string text)
		{
			XmlNode xmlNode = xmlDocument.SelectSingleNode(StringResolver.GetString(-646514494) + tagName);
			if (xmlNode == null)
			{
				xmlNode = parent.OwnerDocument.CreateElement(tagName);
				parent.AppendChild(xmlNode);
			}
			if (text != null)
			{
				xmlNode.InnerText = text;
			}
			return xmlNode;
		}

		private void OnLicenseKeyTextChanged(object sender, TextChangedEventArgs e)
		{
			// A key accepted by the helper reloads the whole panel (not awaited) and clears the
			// message. Otherwise a red message is shown.
			if (VersionHelper.HandleKeyTextChanged(this.LicenseKeyBox, e))
			{
				this.LoadAsync();
				this.MessageLabel.Content = string.Empty;
				return;
			}
			this.MessageLabel.Content = StringResolver.GetString(-646520301);
			this.MessageLabel.Foreground = Brushes.Red;
		}

		private void RefreshOnDispatcher()
		{
			this.Refresh();
		}

		/// <summary>
		/// Outcome of a license check. Valid, NoOwner and OwnerMismatch are the unexpired results
		/// and differ only by owner.
		/// </summary>
		private enum PanelMode
		{
			Unverified,
			Valid,
			NoOwner,
			OwnerMismatch,
			GracePeriod,
			Expired,
			Offline
		}

		/// <summary>
		/// Host state found by LoadAsync. Any value other than Default replaces the normal notice.
		/// </summary>
		private enum AccountState
		{
			Default,
			NotLoaded,
			BothEnabled
		}

		/// <summary>
		/// Kind of status text: Success shows green or orange, Error and Timeout red, and Info
		/// black.
		/// </summary>
		private enum MessageKind
		{
			Info,
			Success,
			Error,
			Timeout
		}
	}
}
