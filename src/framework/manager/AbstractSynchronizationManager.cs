/*
 * Synchronizes a client with a remote server over HTTP(S). A hello request yields a list of server
 * configurations, and for one of them at a time the code fetches a new icod, a version list and
 * XSD schemas, downloads certificate changes, posts the local certificate body, then downloads
 * reference files and an updater or installer. Each request is a nested Step object that builds
 * its URL through a UrlConstructor and raises AfterStepExecute with the response stream. The
 * manager's OnAfter...Execute handlers, subscribed to that event, parse the body into fields such
 * as helloResponse, versionResponse and certificateChanges, which the next step handler reads as
 * soon as Execute returns. DoRestore and DoModifyArm reuse the same pieces for a restore request
 * and for applying an encrypted zip package offline. Derived classes supply certificate handling,
 * reference updaters, program-file handling and endpoint suffixes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Xml.Schema;
using Ionic.Zip;
using JalvaTor.Framework.events;
using JalvaTor.Framework.exception;
using JalvaTor.Framework.model;
using JalvaTor.Framework.util;
using JalvaTor.Framework.util.enumeration;
using JalvaTor.Framework.util.xml;
using JalvaTor.Framework.util.xml.PojoClasses;
using log4net;
using HttpStatusCode = System.Net.HttpStatusCode;
using Version = JalvaTor.Framework.util.xml.PojoClasses.Version;
using ContentEventArgs = JalvaTor.Framework.events.InternetSyncEventArgs.ContentEventArgs;
using ReferenceFileRecieveEventArgs = JalvaTor.Framework.events.InternetSyncEventArgs.ReferenceFileRecieveEventArgs;
using ProgramUpdateFileRecieveEventArgs = JalvaTor.Framework.events.InternetSyncEventArgs.ProgramUpdateFileRecieveEventArgs;
using HelloResponseEventArgs = JalvaTor.Framework.events.InternetSyncEventArgs.HelloResponseEventArgs;
using ConnectionEventArgs = JalvaTor.Framework.events.InternetSyncEventArgs.ConnectionEventArgs;
using JalvaTor.Framework.service;

namespace JalvaTor.Framework.manager
{
	/// <summary>
	/// Base of the synchronization managers, holding the per-run state shared by the step handlers.
	/// An instance is meant for one run at a time, because every handler writes into the same
	/// result fields.
	/// </summary>
	public abstract class AbstractSynchronizationManager
	{
		#region logging

		/// <summary>
		/// A single static logger shared by every derived manager, since its category is fixed to
		/// this base type.
		/// </summary>
		protected static readonly log4net.ILog log = LogManager.GetLogger(typeof(AbstractSynchronizationManager));

		#endregion

		#region fields

		// данные арма внешнего блока
		protected Arm _currentArm;

		// имя файла сертификата tpparms секурити
		protected string _certificateSecurityName;

		/// <summary>
		/// Certificate subject name used only by GetSimProjectFromCdb. The three-argument
		/// constructor copies the main name into it, so both lookups find the same certificate
		/// unless the four-argument constructor is used.
		/// </summary>
		protected string _simCertificateSecurityName;

		// тип внешнего блока ( сертификатор, администратор, эмулятор )
		protected readonly CertificateType _type;

		/// <summary>
		/// Request timeout in milliseconds (25 seconds). It is static, so every manager instance
		/// and every nested step shares it. ReferenceFileStep multiplies it by five, and SaveStep
		/// uses its own 600000.
		/// </summary>
		protected static int timeOut = 25000;
		/// <summary>
		/// Results of the step handlers. Each OnAfter...Execute handler assigns one of these, and
		/// the following step handler or DoSync reads it, so they only hold data for the current
		/// run and are overwritten on the next.
		/// </summary>
		protected HelloResponse helloResponse;
		protected IcodInfo newIcodInfo;
		protected Version versionResponse;
		protected CertificateChanges certificateChanges;
		/// <summary>
		/// Set by OnAfterSaveStepExecute, together with the raw XML in xmlContent, and then passed
		/// to MakeSyncPostedCertificate.
		/// </summary>
		public SaveCertificate saveCertificate;
		/// <summary>
		/// Stored by DoRestore before any request, so that the restore response handler of a
		/// derived class can read it.
		/// </summary>
		protected string syncZipFilePath;

		/// <summary>
		/// Cleared to an empty string at the start of DoSync. ProgramUpdateFilePath exposes it
		/// read-only.
		/// </summary>
		protected string programUpdateFilePath;
		
		public string ProgramUpdateFilePath
		{
			get { return programUpdateFilePath; }
		}
		
		
		#endregion

		#region construct

		/// <summary>
		/// Uses one certificate name for both the synchronization lookup and the sim-project
		/// lookup.
		/// </summary>
		protected AbstractSynchronizationManager(Arm arm, string certificateSecurityName, CertificateType type)
		{
			_currentArm = arm;
			_certificateSecurityName = certificateSecurityName;
			_simCertificateSecurityName = certificateSecurityName;
			_type = type;
		}


		/// <summary>
		/// Lets the sim-project requests use a different client certificate from the
		/// synchronization requests.
		/// </summary>
		protected AbstractSynchronizationManager(Arm arm, string certificateSecurityName, 
													string simCertificateSecurityName,
													CertificateType type)
		{
			_currentArm = arm;
			_certificateSecurityName = certificateSecurityName;
			_simCertificateSecurityName = simCertificateSecurityName;
			_type = type;
		}

		#endregion

		#region event handlers

		// выполнение шага hello
		protected void OnAfterHelloStepExecute(object sender, ContentEventArgs e)
		{
			// Subscribed by HelloStepHandler to HelloStep.AfterStepExecute, so it runs inside
			// HelloStep.Execute while the response is still open. The parsed result is stored in
			// helloResponse. A missing or empty cdbCfg list is refused, because DoSync and
			// DoRestore iterate over it to pick a server.
			string content;
			
			// чтение ответного потока
			try
			{
				var streamReader = new StreamReader(e.Content, Encoding.UTF8);
				content = streamReader.ReadToEnd();
				// Trim makes a body consisting only of spaces or line breaks count as empty too.
				if (String.IsNullOrEmpty(content.Trim()))
					// не загружен ответ hello
					throw new AppSyncException("error_sync_##_helloresponseisempty");
			}
			catch (AppException)
			{
				// AppException instances pass through unchanged, so their message key survives.
				// Any other reading failure becomes the empty-response error, with the original as
				// inner exception.
				throw;
			}
			catch (Exception ex)
			{
				throw new AppSyncException("error_sync_##_helloresponseisempty", ex);
			}

			// десериализация ответа hello в объект выходного потока
			try
			{
				helloResponse = XmlParser.Instance.ParseHello(content, "helloResponse.xsd");
				
				if(helloResponse == null)
					throw new AppSyncException("error_sync_##_helloresponseisempty");
				
				if(helloResponse.cdbCfg == null || helloResponse.cdbCfg.Count == 0)
					throw new AppSyncException("error_sync_##_helloresponse_cdbcfgisempty");
				
				// The whole body is logged only after it has parsed and passed both checks.
				log.Info("hello content: " + content);
			}
			catch (AppParseException ape)
			{
				throw new AppSyncException("error_sync_##_helloresponseparsing", ape);
			}
			catch (AppException ae)
			{
				// Errors raised by the checks above are rewrapped with the same message key, so
				// callers always get an AppSyncException from this block.
				throw new AppSyncException(ae.Message, ae);
			}
	        catch (Exception ex)
	        {
			    throw new AppSyncException("error_sync_00_systemerror", ex);
	        }
		}


		protected virtual void OnAfterIcodStepExecute(object sender, ContentEventArgs e)
		{
			// Virtual, so derived managers can replace icod handling. Copies the whole response
			// into memory, validates it with ValidateNewIcod and persists it through
			// SaveNewArmIcod, which also replaces the global current arm. IcodStepHandler relies
			// on that replacement to read the new key expiration afterwards.
			byte[] data;

			// чтение icoda и формирование массива байт
			try
			{
				// A 4097-byte buffer. The loop keeps reading until Read returns 0; writing those
				// final 0 bytes before the break adds nothing to the stream.
				var buffer = new byte[0x1001];
				var inputStream = e.Content;
				var ms = new MemoryStream();
				while (true)
				{
					int read = inputStream.Read(buffer, 0, buffer.Length);
					ms.Write(buffer, 0, read);

					if (read == 0)
					{
						break;
					}
				}
				data = ms.ToArray();

				if (data.Length == 0)
					throw new AppSyncException("error_sync_##_icodnoresponse");
			}
			catch (Exception ex)
			{
				// This try has no AppException clause, so the empty-response error thrown just
				// above also ends up here, as the inner exception of the generic system error.
				throw new AppSyncException("error_sync_00_systemerror", ex);
			}

			// проверка нового icoda и получение его данных
			newIcodInfo = ValidateNewIcod(data);

			// сохранение нового icoda в арме и обновление данных arma и его настроек
			SaveNewArmIcod(data, newIcodInfo);
		}

		/// <summary>
		/// Reads the version response as UTF-8 and stores the parsed result in versionResponse.
		/// DoSync then queries that object for the XSD, reference and program file versions. Before
		/// parsing, the body is tried as an error message, so a server-side error document is
		/// reported as info_versionresponse_error rather than as a parse failure.
		/// </summary>
		protected void OnAfterVersionStepExecute(object sender, ContentEventArgs e)
		{
			// прочитать контент в виде строки
			string content;
			try
			{
				// прочитать входящий поток в строку
				var streamReader = new StreamReader(e.Content, Encoding.UTF8);
				content = streamReader.ReadToEnd();

				// Unlike the hello handler there is no Trim here, so a body of only whitespace
				// passes this check and is left to the parser.
				if (String.IsNullOrEmpty(content))
					// пустой ответ сервера на запрос version
					throw new AppSyncException("error_sync_##_versionresponseisempty");

			}
			catch (AppException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new AppSyncException("error_sync_00_systemerror", ex);
			}

			try
			{
				// ErrorHandler returns null when the body does not match errorMsg.xsd, which is
				// the normal case for a real version response.
				var errorMsg = ErrorHandler(content);
				if (errorMsg != null)
				{
					throw new AppSyncException("info_versionresponse_error", errorMsg);
				}
			}
			catch (AppSyncException)
			{
				throw;
			}

			// десериализовать его в объект
			try
			{
				// пробуем получить объект из строки
				versionResponse = XmlParser.Instance.ParseVersion(content, "versionResponse.xsd");
				if (versionResponse == null)
					// пустой объект из десериализованного ответа на version
					throw new AppSyncException("error_sync_##_versionresponseisempty");

			}
			catch (AppParseException ape)
			{
				throw new AppSyncException("error_sync_##_versionresponseparsing", ape);
			}
			catch (AppException ae)
			{
				throw new AppSyncException(ae.Message, ae);
			}
			catch (Exception ex)
			{
				throw new AppSyncException("error_sync_00_systemerror", ex);
			}
		}

		/// <summary>
		/// Обработка ответа сервера на загрузку списка изменений
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void OnAfterChangesStepExecute(object sender, ContentEventArgs e)
		{
			// прочитать контент в виде строки
			string content;
			// The result lands in certificateChanges, which ChangesStepHandler passes to
			// MakeCertificateChanges right after Execute returns. The reading and parsing follow
			// the version handler, without the error-message check.
			try
			{
				// прочитать входящий поток в строку
				var streamReader = new StreamReader(e.Content, Encoding.UTF8);
				content = streamReader.ReadToEnd();

				if (String.IsNullOrEmpty(content))
					// пустой ответ сервера на запрос changes
					throw new AppSyncException("error_sync_##_changesresponseisempty");

			}
			catch (AppException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new AppSyncException("error_sync_00_systemerror", ex);
			}

			// десериализовать его в объект
			try
			{
				// пробуем получить объект из строки
				certificateChanges = XmlParser.Instance.ParseChanges(content, "changesResponse.xsd");
				if (certificateChanges == null)
					// пустой объект из десериализованного ответа на changes
					throw new AppSyncException("error_sync_##_changesresponseisempty");
			}
			catch (AppParseException ape)
			{
				throw new AppSyncException("error_sync_##_changesresponseparsing", ape);
			}
			catch (AppException ae)
			{
				throw new AppSyncException(ae.Message, ae);
			}
			catch (Exception ex)
			{
				throw new AppSyncException("error_sync_00_systemerror", ex);
			}
		}

		/// <summary>
		/// Parses the reply to the certificate POST into saveCertificate. An empty body is not
		/// checked before parsing, so it is left to the parser and the null check below.
		/// </summary>
		protected void OnAfterSaveStepExecute(object sender, ContentEventArgs e)
		{
			// прочитать контент в виде строки
			string content;
			try
			{
				// прочитать входящий поток в строку
				var streamReader = new StreamReader(e.Content, Encoding.UTF8);
				content = streamReader.ReadToEnd();

			}
			catch (AppException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new AppSyncException("error_sync_00_systemerror", ex);
			}

			// десериализовать его в объект
			try
			{
				// пробуем получить объект из строки
				saveCertificate = XmlParser.Instance.ParseSaveCertificate(content, "saveCertificate.xsd");
				if (saveCertificate == null)
					// пустой объект из десериализованного ответа на save
					throw new AppSyncException("error_sync_##_saveresponseisempty");
				
				// The raw XML is kept on the object, so MakeSyncPostedCertificate receives both
				// the parsed fields and the original text.
				saveCertificate.xmlContent = content;
			}
			catch (AppParseException ape)
			{
				throw new AppSyncException("error_sync_##_saveresponseparsing", ape);
			}
			catch (AppException ae)
			{
				throw new AppSyncException(ae.Message, ae);
			}
			catch (Exception ex)
			{
				throw new AppSyncException("error_sync_00_systemerror", ex);
			}
		}

		/// <summary>
		/// Обработка ответного потока обновленного справочника
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnAfterReferenceFileStepExecute(object sender, ReferenceFileRecieveEventArgs e)
		{
			// GetReferenceUpdater maps the file to a type that needs a public parameterless
			// constructor and a public instance method UpdateReference taking the arm and these
			// event arguments. A null type means the file has no updater; it is skipped without
			// error.
			var referenceUpdaterType = GetReferenceUpdater(e.FileVersion);
			if (referenceUpdaterType == null) return;
			try
			{
				var referenceUpdaterInstance = Activator.CreateInstance(referenceUpdaterType);
				// The method is bound by name at run time, so renaming UpdateReference or changing
				// its parameters in an updater class only fails when this line runs. InvokeMember
				// wraps exceptions thrown inside the method in a TargetInvocationException, so
				// those reach the general clause below.
				referenceUpdaterType.InvokeMember("UpdateReference",
					System.Reflection.BindingFlags.InvokeMethod |
					System.Reflection.BindingFlags.Public |
					System.Reflection.BindingFlags.Instance, null,
					referenceUpdaterInstance, new object[] { _currentArm, e });
			}
			catch (AppException)
			{
				throw;
			}
			catch (Exception ex)
			{
				// The key ends with the file name; for a file named currency.xml it becomes
				// error_sync_##_update_reference_currency.xml.
				throw new AppSyncException("error_sync_##_update_reference_" + e.FileVersion.name, ex);
			}
		}

		/// <summary>
		/// Unlike the other handlers, this one does not throw on bad content. An empty or malformed
		/// schema is logged, reported through the ErrorXsd event and skipped, so DoSync carries on
		/// with whatever schema is already stored. Valid content is written to the XsdSchema
		/// records: created on the first download, updated afterwards.
		/// </summary>
		protected virtual void OnAfterXsdFileStepExecute(object sender, ReferenceFileRecieveEventArgs e)
		{
			var stContent = new StreamReader(e.Content, Encoding.UTF8);
			var content = stContent.ReadToEnd();
			if (String.IsNullOrEmpty(content))
			{
				var msg = "Xsd-файл " + e.FileVersion.name + " пуст";
				log.Error(msg);
				OnErrorXsd(msg);
				return;
			}
			try
			{
				// Used only as a well-formedness check; nothing from it is kept.
				XmlParser.Instance.LoadXml(content);
			}
			catch (Exception ex)
			{
				var msg = "Xsd-файл " + e.FileVersion.name + " не может быть загружен как xml-документ";
				log.Error(msg, ex);
				OnErrorXsd(msg);
				return;
			}
			
			IXsdSchemaManager xsdManager = new XsdSchemaManager();
			XsdSchema xsdSchema = xsdManager.GetXsdSchemaByFileName(e.FileVersion.name);

			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(content);
			// The schema text is stored as the output of AESDecryptor.Encrypt, not as plain UTF-8
			// bytes, so any reader of XsdSchema.FileContent has to reverse that.
			byte[] buffer = AESDecryptor.Encrypt(bytes);
			
			if (xsdSchema == null)
			{
				var s = new XsdSchema();
				s.FileContent = buffer;
				s.FileName = e.FileVersion.name;
				// TryParse leaves version at 0 when the server string is not an integer, so such a
				// schema is stored with version 0. GetListXsdForUpdate logs and skips the same
				// unparsable entry on later runs.
				Int32 version;
				Int32.TryParse(e.FileVersion.version, out version);
				s.Version = version;

				xsdManager.createModel(s);
			}
			else
			{
				xsdSchema.FileContent = buffer;
				Int32 version;
				Int32.TryParse(e.FileVersion.version, out version);
				xsdSchema.Version = version;

				xsdManager.updateModel(xsdSchema);
			}
		}

		#endregion

		#region steps handlers

		/// <summary>
		/// Sends the hello through a fresh HelloStep whose handler fills helloResponse, then raises
		/// HelloResponse for listeners. The event only fires when Execute and the handler completed
		/// without throwing.
		/// </summary>
		protected void HelloStepHandler(UrlConstructor url, X509Certificate2 x509)
		{
			var helloStep = new HelloStep(_currentArm, x509);
			helloStep.AfterStepExecute += OnAfterHelloStepExecute;
			helloStep.Execute(url);

			// издаем событие, что загружен ответ на hello
			OnHelloResponse(helloResponse);
		}

		/// <summary>
		/// Points the UrlConstructor at one sim configuration and installs the caller's arguments
		/// as its query. SimProjectStep does not call Update(args), so these arguments, not the arm
		/// arguments, end up in the URL.
		/// </summary>
		protected void SimProjectStepHandler(ProtoCfgInfo config, IDictionary<String, String> args, UrlConstructor url, X509Certificate2 x509)
		{
			url.Update(config, args);

			var simProjStep = new SimProjectStep(_currentArm, x509);
			simProjStep.AfterStepExecute += OnAfterSimProjectStepExecute;
			simProjStep.Execute(url);
		}

		/// <summary>
		/// Returns the parsed error message, or null when the text does not parse against
		/// errorMsgSim.xsd. A null result therefore means the content is not an error document.
		/// Other AppException instances propagate, and anything else becomes system_error.
		/// </summary>
		protected ErrorMsgSim ErrorSimHandler(string content)
		{
			ErrorMsgSim message;
			// пробуем получить объект из строки
			try
			{
				// пробуем получить объект из строки
				message = XmlParser.Instance.ParseErrorSim(content, "errorMsgSim.xsd");
			}
			catch (AppParseException)
			{
				return null;
			}
			catch (AppException ae)
			{
				throw ae;
			}
			catch (Exception ex)
			{
				throw new AppSyncException("system_error", ex);
			}
			return message;
		}

		/// <summary>
		/// Same contract as ErrorSimHandler, for errorMsg.xsd. OnAfterVersionStepExecute treats a
		/// non-null result as a server error.
		/// </summary>
		protected ErrorMsg ErrorHandler(string content)
		{
			ErrorMsg message = null;
			// пробуем получить объект из строки
			try
			{
				// пробуем получить объект из строки
				message = XmlParser.Instance.ParseError(content, "errorMsg.xsd");
			}
			catch (AppParseException)
			{
				return null;
			}
			catch (AppException ae)
			{
				throw ae;
			}
			catch (Exception ex)
			{
				throw new AppSyncException("system_error", ex);
			}
			return message;
		}

		/// <summary>
		/// обработка шага icod в DoSync
		/// </summary>
		/// <param name="config"></param>
		/// <param name="url"></param>
		/// <param name="x509"></param>
		protected void IcodStepHandler(ProtoCfgInfo config, UrlConstructor url, X509Certificate2 x509)
		{
			// Switches protocol, host, port and path to this server configuration.
			// IcodStep.Execute then replaces the arguments with the arm arguments.
			url.Update(config);

			// The suffix comes from the virtual GetIcodSuffix, so derived managers can target
			// another endpoint.
			var icodStep = new IcodStep(_currentArm, x509, GetIcodSuffix());
			icodStep.AfterStepExecute += OnAfterIcodStepExecute;
			icodStep.Execute(url);

			// The icod handler stored a freshly loaded arm in the global context. Reading it back
			// makes this manager, and every Step created later, use the new key and settings.
			_currentArm = GlobalContextService.GetCurrentArm();

			// The arm is refused once the current time is past DateUtil.EndOfDay of the key
			// expiration. This error is not a WebException, so it ends DoSync or DoRestore instead
			// of moving on to the next server.
			if (DateUtil.EndOfDay(_currentArm.ArmIcod.IcodInfo.keyExpiration).CompareTo(DateTime.Now) < 0)
			{
				throw new AppSyncException("error_arm_is_blocked");
			}
		}

		/// <summary>
		/// Fills versionResponse. In DoSync it runs right after IcodStepHandler, so the step's
		/// arguments come from the refreshed _currentArm and the URL still points at the chosen
		/// server.
		/// </summary>
		protected void VersionStepHandler(UrlConstructor url, X509Certificate2 x509)
		{
			var versionStep = new VersionStep(_currentArm, x509, GetVersionSuffix());
			versionStep.AfterStepExecute += OnAfterVersionStepExecute;
			versionStep.Execute(url);
		}


		/// <summary>
		/// Downloads the changes since the arm's last known change id. The parsed list is handed to
		/// the derived MakeCertificateChanges before returning.
		/// </summary>
		protected void ChangesStepHandler(UrlConstructor url, X509Certificate2 x509)
		{
			var changesStep = new ChangesStep(_currentArm, x509, GetChangesSuffix());
			changesStep.AfterStepExecute += OnAfterChangesStepExecute;
			changesStep.Execute(url);

			MakeCertificateChanges(certificateChanges);
		}

		// отправка на сервер сертификата и получение ответа о принятых и отправленных сертификатах
		protected void SaveStepHandler(UrlConstructor url, X509Certificate2 x509)
		{
			//получить тело сертификата
			var certificatesBody = GetCertBody(_currentArm);

			// The body is built by the derived GetCertBody before the step is created, so a
			// failure there aborts the save without contacting the server.
			var saveStep = new SaveStep(_currentArm, x509, GetSaveSuffix());
			saveStep.AfterStepExecute += OnAfterSaveStepExecute;
			saveStep.Execute(url, certificatesBody);
			
			// Receives the server's reply as parsed by OnAfterSaveStepExecute.
			MakeSyncPostedCertificate(saveCertificate);
		}

		
		/// <summary>
		/// The response goes to the derived OnAfterRestoreStepExecute, which can read the
		/// syncZipFilePath set by DoRestore.
		/// </summary>
		protected void RestoreStepHandler(UrlConstructor url, X509Certificate2 x509)
		{
			var restoreStep = new RestoreStep(_currentArm, x509, GetRestoreSuffix());
			restoreStep.AfterStepExecute += OnAfterRestoreStepExecute;
			restoreStep.Execute(url);
		}

		// обработка шага загрузки справочника
		protected void ReferenceFileStepHandler(UrlConstructor url, X509Certificate2 x509, FileVersion fileVersion)
		{
			// ReferenceFileStep requests urlConstructor.ServerRoot directly, so the caller must
			// build the UrlConstructor with the file's own path.
			var referenceFileStep = new ReferenceFileStep(_currentArm, x509);
			referenceFileStep.AfterStepExecute += OnAfterReferenceFileStepExecute;
			referenceFileStep.Execute(url, fileVersion);
		}

		// обработка шага загрузки файла updater-а
		protected void ProgramFileStepHandler(UrlConstructor url, X509Certificate2 x509, FileVersion fileVersion)
		{
			// The downloaded program file goes to the derived OnAfterProgramFileStepExecute,
			// together with the file name taken from the URL.
			var updateFileStep = new ProgramFileStep(_currentArm, x509);
			updateFileStep.AfterStepExecute += OnAfterProgramFileStepExecute;
			updateFileStep.Execute(url, fileVersion);
		}


		// обработка шага загрузки xsd-файла
		protected void XsdFileStepHandler(UrlConstructor url, X509Certificate2 x509, FileVersion fileVersion)
		{
			// Schema content is handled by OnAfterXsdFileStepExecute, which derived managers can
			// override.
			var xsdFileStep = new XsdFileStep(_currentArm, x509);
			xsdFileStep.AfterStepExecute += OnAfterXsdFileStepExecute;
			xsdFileStep.Execute(url, fileVersion);
		}
		#endregion

		/// <summary>
		/// Looks in the current user's personal store for a certificate that is valid right now and
		/// whose first CN element equals certificateName exactly, compared case-sensitively.
		/// Returns null when none matches. The steps then throw securitycertificatenotfound for an
		/// https request.
		/// </summary>
		protected X509Certificate2 GetSecurityCertificate(string certificateName)
		{
			// получение сертификата из tpparms секурити по имени
			var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
			// OpenExistingOnly makes Open throw when the store does not exist, instead of creating
			// it.
			store.Open(OpenFlags.OpenExistingOnly);

			X509Certificate2Collection certificates = store.Certificates;
			// FindByTimeValid with DateTime.Now drops expired and not-yet-valid certificates.
			// Passing false for validOnly means the certificate chain is not checked.
			X509Certificate2Collection certsByValidDate = certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
			store.Close();

			if (certsByValidDate.Count == 0)
				// сертификат не найден ни одного сертификата
				return null;

			// среди сертификатов, действующих на текущую дату, ищем по имени
			foreach (X509Certificate2 x in certsByValidDate)
			{
				if (x.SubjectName.Name == null) continue;
				var arrSubjectNames = x.SubjectName.Name.Split(',');
				// Example: the subject CN=SyncClient, O=Org splits on commas; the segment
				// CN=SyncClient is kept and split on '=', and SyncClient is compared. Only the
				// first segment containing CN= is examined.
				var arrCn = arrSubjectNames.Where(subjName => subjName.IndexOf("CN=") >= 0);
				if(arrCn.Count() == 0) continue;

				var cnRow = arrCn.First();
				var arrName = cnRow.Split('=');
				if (arrName.Length > 1 && arrName[1].Equals(certificateName)) return x;
			}

			return null;
		}

		/// <summary>
		/// Virtual check of a downloaded or unpacked icod. ArmIcodManager decodes it; then
		/// belmevelNr, armNr and sertType must match the arm currently in use, checked in that
		/// order, so the first mismatch decides which error key is reported. Returns the decoded
		/// info for SaveNewArmIcod.
		/// </summary>
		public virtual IcodInfo ValidateNewIcod(byte[] data)
		{
			IArmIcodManager armIcodManager = new ArmIcodManager();

			// проверяем получение и данные icoda
			var icodInfo = armIcodManager.ValidateNewIcod(data);

			if (icodInfo == null)
				// проверка icoda не пройдена
				throw new AppSyncException("error_sync_##_icodvalidationfailed");

			if (icodInfo.belmevelNr != _currentArm.ArmIcod.IcodInfo.belmevelNr)
				// icod для другой организации
				throw new AppSyncException("error_sync_##_icod_tppnr");

			if (icodInfo.armNr != _currentArm.ArmIcod.IcodInfo.armNr)
				// icod для арма с таким же номером но с другим tppnr
				throw new AppSyncException("error_sync_##_icod_armnr");

			// The type is compared with the value ExtentionCertificateType derives from this
			// manager's _type. A manager constructed for one type therefore refuses an icod issued
			// for another.
			if (!icodInfo.sertType.Equals(ExtentionCertificateType.GetType4Sync(_type)))
				// icod для арма другого типа
				throw new AppSyncException("error_sync_##_icod_certificatetype");

			return icodInfo;
		}

		/// <summary>
		/// Finds the stored arm by the numbers inside the new icod, not through _currentArm, and
		/// stores the raw bytes in its ArmIcod, updating or creating that record. It then refreshes
		/// the Belmevel title, reloads the icod info and settings, publishes the arm as the global
		/// current arm and raises SaveNewIcod. It does not assign _currentArm; callers read the arm
		/// back from GlobalContextService.
		/// </summary>
		protected void SaveNewArmIcod(byte[] data, IcodInfo icodInfo)
		{
			IArmManager armManager = new ArmManager();

			// загружаем арм из базы
			var arm = armManager.GetArmByBelmevelNrArmNr(icodInfo.belmevelNr, icodInfo.armNr);

			// не загружается арм из базы
			if (arm == null)
				throw new AppSyncException("error_sync_##_cantfindarmbyicodtppnrarmnr");

			IArmIcodManager armIcodManager = new ArmIcodManager();

			// обновляем данные icoda arma
			if (arm.ArmIcod != null)
			{
				arm.ArmIcod.Icod = data;
				// The instance returned by updateModel replaces the reference held by the arm.
				arm.ArmIcod = armIcodManager.updateModel(arm.ArmIcod);
			}
			else
			{
				var armIcod = new ArmIcod{ Icod = data };
				arm.ArmIcod = armIcodManager.createModel(armIcod);
			}

			// обновляем название организации
			if (arm.Belmevel != null)
			{
				// An empty belmevelName in the icod leaves the stored title untouched.
				if (!String.IsNullOrEmpty(icodInfo.belmevelName))
				{
					arm.Belmevel.Title = icodInfo.belmevelName;
					new BelmevelManager().updateModel(arm.Belmevel);
				}
			}
			
			// загружаем данные icoda arma
			armIcodManager.SetIcodInfo(arm.ArmIcod);
			// Both reloads happen before SetCurrentArm, so SaveNewIcod subscribers and later steps
			// see the updated icod info and settings.
			armManager.LoadArmSettings(arm);
			
			// обновляем текущие данные арма
			GlobalContextService.SetCurrentArm(arm);

			OnSaveNewIcod();
		}

		/// <summary>
		/// Appends a sync-history record for the current arm and saves the arm. LastChangeId is the
		/// id of the last entry of certificateList when that list is non-empty; otherwise the
		/// previous record's value is carried over, or 0 for an arm with no history. Example:
		/// changes with ids 40, 41 and 42 store 42, and a later empty list after that record stores
		/// 42 again.
		/// </summary>
		public void SaveNewArmSyncInfo(CertificateChanges certificateChanges)
		{
			// до синхронизации
			var armSyncInfo = new ArmSyncInfo();
			armSyncInfo.FullSoftwareVersion = _currentArm.ArmFullVersion;
			if (certificateChanges != null && certificateChanges.certificateList != null && certificateChanges.certificateList.Count > 0)
			{
				armSyncInfo.LastChangeId = certificateChanges.certificateList[(certificateChanges.certificateList.Count - 1)].id;
			}
			else
			{
				IArmSyncInfoManager asInfoManager = new ArmSyncInfoManager();
				var lastArmInfo = asInfoManager.GetLastArmSyncInfo(_currentArm);
				armSyncInfo.LastChangeId = null == lastArmInfo ? 0 : lastArmInfo.LastChangeId;
			}

			armSyncInfo.SyncDate = DateTime.Now;
			armSyncInfo.SyncType = (int)SyncType.InternetSync;

			// An empty list is replaced by a new one too, which changes only the instance.
			if (_currentArm.ArmSyncInfos == null
				|| _currentArm.ArmSyncInfos.Count == 0)
			{
				_currentArm.ArmSyncInfos = new List<ArmSyncInfo>();
			}
			
			armSyncInfo.Arm = _currentArm;
			_currentArm.ArmSyncInfos.Add(armSyncInfo);

			// обновляем инфо об обновлении арма
			IArmManager armManager = new ArmManager();
			// The arm returned by updateModel replaces _currentArm before its settings are
			// reloaded and it is published as the global current arm.
			_currentArm = armManager.updateModel(_currentArm);
			armManager.LoadArmSettings(_currentArm);
			
			// обновляем текущие данные арма
			GlobalContextService.SetCurrentArm(_currentArm);
		}

		/// <summary>
		/// Decrypts the offline package with the arm's key, unpacks it as a zip into a temporary
		/// directory and returns that directory's path. GetIcodFile, GetVersionFile,
		/// GetCertificateChanges and GetReferenceFile then read from that directory.
		/// </summary>
		private string DecryptUnzipModifiedFile(FileInfo inputEncryptedFilePath)
		{
			// читаем сертификат из файла
			var inputStream = new FileStream(inputEncryptedFilePath.FullName, FileMode.Open, FileAccess.Read);
			var encryptedFile = new byte[inputStream.Length];
			// One Read call fills a buffer sized to the file length, so the whole file is read
			// before decryption.
			inputStream.Read(encryptedFile, 0, encryptedFile.Length);
			
			// закрываем потом входного файла
			inputStream.Close();
			
			// расшифровываем файл
			var unzippedByte = AESDecryptor.DecryptToBytes(encryptedFile, _currentArm.ArmIcod.IcodInfo.armKey);
			if(unzippedByte == null || unzippedByte.Length == 0)
				throw new AppSyncException("error_sync_##_wrongupdatefile");

			// генерируем имя выхлопного файла
			var outFilePath = Path.GetTempPath() + inputEncryptedFilePath.Name;

			// создаем выхлопную директорию
			var outputDir = new DirectoryInfo(outFilePath);
			if (!outputDir.Exists)
			{
				outputDir.Create();
			}
			
			var outputRoot = outputDir.FullName;
			// The trailing separator makes the prefix check below exact. Without it, an entry
			// resolving into a sibling such as pkg.dat2 would still start with the root text.
			if (!outputRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
				outputRoot += Path.DirectorySeparatorChar;

			// разархивируем файл с расширением zip
			using (var zip = ZipFile.Read(new MemoryStream(unzippedByte)))
			{
				if(zip == null) 
					throw new AppSyncException("error_sync_##_cantunzipupdatefile");
				
				foreach (var zipEntry in zip)
				{
					if(zipEntry == null) 
						throw new AppSyncException("error_sync_##_cantunzipupdatefile");

					// файл архива должен распаковываться только внутрь выхлопной директории
					var entryPath = Path.GetFullPath(Path.Combine(outputDir.FullName, zipEntry.FileName));
					// Example: an entry named ../x.txt resolves to x.txt directly in the temp
					// folder, which does not start with outputRoot. The unpacking then stops with
					// an exception, and entries already extracted stay on disk.
					if (!entryPath.StartsWith(outputRoot, StringComparison.OrdinalIgnoreCase)
						&& !entryPath.Equals(outputDir.FullName.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
						throw new AppSyncException("error_sync_##_cantunzipupdatefile");
					
					// Extract receives the directory, not entryPath; the check above only decides
					// whether the entry is allowed.
					zipEntry.Extract(outputDir.FullName, ExtractExistingFileAction.OverwriteSilently);
				}
			}
			return outFilePath;
		}

		/// <summary>
		/// Reads the whole i.cod file from the unpacked package. A missing file surfaces as the
		/// FileStream exception, not as an AppSyncException.
		/// </summary>
		private byte[] GetIcodFile(string icodDirPath)
		{
			// читаем icod из файла
			var inputStream = new FileStream(Path.Combine(icodDirPath, "i.cod"), FileMode.Open, FileAccess.Read);
			var bytes = new byte[inputStream.Length];
			inputStream.Read(bytes, 0, bytes.Length);
			inputStream.Close();
			
			if(bytes == null) 
				throw new AppSyncException("error_sync_##_cantloadicodfile");
			
			return bytes;
		}

		/// <summary>
		/// Reads version.xml from the package and parses it with the same schema as an online
		/// version response, so DoModifyArm can query it the same way as versionResponse.
		/// </summary>
		private Version GetVersionFile(string versionDirPath)
		{
			// читаем версию из файла
			var streamReader = new StreamReader(Path.Combine(versionDirPath, "version.xml"), Encoding.UTF8);
			string content = streamReader.ReadToEnd();
			streamReader.Close();
			
			//проверяем не пустая ли строка
			if(String.IsNullOrEmpty(content))
				throw new AppSyncException("error_sync_##_cantloadversionfile");
			
			// десериализовать его в объект
			Version version;
			try
			{
				// пробуем получить объект из строки
				version = XmlParser.Instance.ParseVersion(content, "versionResponse.xsd");
				if (version == null)
					// пустой объект из десериализованного ответа на version
					throw new AppSyncException("error_sync_18_versionresponseisempty");

			}
			catch (AppException ae)
			{
				// Every AppException from this block, including the null-result error above if it
				// is one, is reported under the parsing key with the original as inner exception.
				throw new AppSyncException("error_sync_19_versionresponseparsing", ae);
			}
			catch (Exception ex)
			{
				throw new AppSyncException("system_error", ex);
			}

			return version;
		}

		/// <summary>
		/// Reads changes.xml from the package and parses it like an online changes response.
		/// DoModifyArm passes the result to MakeCertificateChanges and to SaveNewArmSyncInfo.
		/// </summary>
		private CertificateChanges GetCertificateChanges(string changesDirPath)
		{
			// читаем изменения из файла
			var streamReader = new StreamReader(Path.Combine(changesDirPath, "changes.xml"), Encoding.UTF8);
			string content = streamReader.ReadToEnd();
			streamReader.Close();
			
			//проверяем не пустая ли строка
			if(String.IsNullOrEmpty(content))
				throw new AppSyncException("error_sync_##_cantloadversionfile");
			
			// десериализовать его в объект
			CertificateChanges certificateChanges;
			
			try
			{
				// пробуем получить объект из строки
				certificateChanges = XmlParser.Instance.ParseChanges(content, "changesResponse.xsd");
				if (certificateChanges == null)
					// пустой объект из десериализованного ответа на changes
					throw new AppSyncException("error_sync_28_changesresponseisempty");
			}
			catch (AppException ae)
			{
				throw new AppSyncException("error_sync_29_changesresponseparsing", ae);
			}
			catch (Exception ex)
			{
				throw new AppSyncException("system_error", ex);
			}
			return certificateChanges;
		}

		#region events
		
		/// <summary>
		/// Backing delegate for HelloResponse. The accessors below are marked
		/// MethodImplOptions.Synchronized, which locks on the instance, so handlers added and
		/// removed from several threads are not lost.
		/// </summary>
		private event HelloResponseEventHandler helloResponseHandler;

		public event HelloResponseEventHandler HelloResponse
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				helloResponseHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				helloResponseHandler -= value;
			}
		}
		public delegate void HelloResponseEventHandler(object sender, HelloResponseEventArgs e);

		/// <summary>
		/// Raised by HelloStepHandler after a successful hello, with the parsed response.
		/// </summary>
		public virtual void OnHelloResponse(HelloResponse response)
		{
			if (helloResponseHandler != null)
				helloResponseHandler(this, new HelloResponseEventArgs(response));
		}
		
		
		/// <summary>
		/// Raised at the end of SaveNewArmIcod, after the new arm has been published to
		/// GlobalContextService.
		/// </summary>
		private event SaveNewIcodEventHandler saveNewIcod;

		public event SaveNewIcodEventHandler SaveNewIcod
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				saveNewIcod += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				saveNewIcod -= value;
			}
		}
		public delegate void SaveNewIcodEventHandler(object sender, EventArgs e);

		public virtual void OnSaveNewIcod()
		{
			if (saveNewIcod != null)
				saveNewIcod(this, new EventArgs());
		}
		/// <summary>
		/// ErrorXsd passes the message text itself as the second argument instead of an EventArgs.
		/// It is raised only by OnAfterXsdFileStepExecute, for empty or malformed schemas.
		/// </summary>
		private event ErrorXsdEventHandler errXsd;

		public event ErrorXsdEventHandler ErrorXsd
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				errXsd += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				errXsd -= value;
			}
		}
		public delegate void ErrorXsdEventHandler(object sender, String msg);

		public virtual void OnErrorXsd(String msg)
		{
			if (errXsd != null)
				errXsd(this, msg);
		}
		#endregion

		#region steps

		/// <summary>
		/// Common entry point of the request steps. Steps that need extra input add overloads of
		/// Execute instead.
		/// </summary>
		public interface IStep
		{
			void Execute(UrlConstructor urlConstructor);
		}

		/// <summary>
		/// Holds the arm, the client certificate and the standard query arguments each request
		/// carries. The arguments are read from the arm in the constructor, so an existing step
		/// keeps the values of the arm as it was at construction.
		/// </summary>
		public abstract class Step : IStep
		{
			/// <summary>
			/// Shared by all nested step classes, because the category is fixed to typeof(Step).
			/// </summary>
			protected static readonly log4net.ILog log = LogManager.GetLogger(typeof(Step));

			protected readonly Arm arm;
			protected readonly IDictionary<string, string> args;
			protected readonly X509Certificate2 x509;

			protected Step(Arm arm, X509Certificate2 x509)
			{
				this.arm = arm;
				this.x509 = x509;
				// tppn is arm.Belmevel.Idx when that is non-zero, and the BelmevelNr string
				// otherwise; tppk carries the key from the decoded icod info. arm.Belmevel and
				// arm.ArmIcod.IcodInfo must be set, otherwise construction fails with a
				// NullReferenceException.
				args = new Dictionary<string, string>
				           {
				               { "tppn", arm.Belmevel.Idx != 0 ? arm.Belmevel.Idx.ToString() : arm.Belmevel.BelmevelNr},
				               { "plcn", arm.Idx.ToString() },
				               { "tppk", arm.ArmIcod.IcodInfo.armKey },
				               { "pver", arm.Version }
				           };
			}

			/// <summary>
			/// The default does nothing. SaveStep, ReferenceFileStep, ProgramFileStep and
			/// XsdFileStep add overloads with extra parameters instead of overriding, so calling
			/// this one-argument Execute on them sends no request.
			/// </summary>
			public virtual void Execute(UrlConstructor urlConstructor)
			{
			}
		}

		public class HelloStep : Step
		{
			private const string stepSuffix = "hello";

			public HelloStep(Arm arm, X509Certificate2 x509)
				: base(arm, x509)
			{
			}

			public override void Execute(UrlConstructor urlConstructor)
			{
				// Installs the arm arguments as the query, giving ServerRoot plus hello plus
				// ?tppn=…&plcn=…&tppk=…&pver=…. The log line below shows only ServerRoot, so the
				// query values do not appear in it.
				urlConstructor.Update(args);
				var helloUrl = urlConstructor.Construct(stepSuffix);
				
				log.Info("hello url: " + urlConstructor.ServerRoot);
				// BeforeStepExecute listeners see the URL before it is checked for emptiness.
				OnBeforeHelloRequest(helloUrl);

				// проверка ссылки
				if (String.IsNullOrEmpty(helloUrl))
					// сгенерирована плохая ссылка для hello
					throw new AppSyncException("error_sync_##_badhellourl");

				// в зависимости от типа соединения загрузить сертификат из секурити
				if (urlConstructor.Cdbproto.Equals("https") && x509 == null)
					throw new AppSyncException("error_sync_##_securitycertificatenotfound");

				// отправляем на сервер рекваест
				var hello = (HttpWebRequest)WebRequest.Create(helloUrl);
				// A null Proxy sends the request directly, bypassing any system proxy settings.
				hello.Proxy = null;
				hello.Method = "GET";
				hello.Timeout = timeOut;

				// если соединение по https то добавляем сертификат к рекваесту
				if (urlConstructor.Cdbproto.Equals("https"))
					hello.ClientCertificates.Add(x509);

				// получение ответа
				var helloResponse = (HttpWebResponse)hello.GetResponse();
				// GetResponse itself throws WebException for connection failures and HTTP error
				// statuses, and the callers of HelloStepHandler turn that into a connection error.
				// These two checks only cover what gets past it.
				if (helloResponse == null)
					// нет ответа сервера на запрос hello
					throw new AppSyncException("error_sync_##_hellonoresponse");

				if (helloResponse.StatusCode != HttpStatusCode.OK)
					// плохой ответ сервера на запрос hello
					throw new AppSyncException("error_sync_##_hellobadresponse");

				// The handler runs synchronously and must finish reading the stream before Close
				// on the next line releases it.
				OnAfterHelloRequest(helloResponse.GetResponseStream());

				helloResponse.Close();
			}

			#region events
			private event BeforeStepExecuteEventHandler beforeStepExecute;

			public event BeforeStepExecuteEventHandler BeforeStepExecute
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add
				{
					beforeStepExecute += value;
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove
				{
					beforeStepExecute -= value;
				}
			}

			public virtual void OnBeforeHelloRequest(string url)
			{
				if (beforeStepExecute != null)
					beforeStepExecute(this, new ConnectionEventArgs(url));
			}
			
			
			private event AfterStepExecuteEventHandler afterStepExecute;

			public event AfterStepExecuteEventHandler AfterStepExecute
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add
				{
					afterStepExecute += value;
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove
				{
					afterStepExecute -= value;
				}
			}

			public virtual void OnAfterHelloRequest(Stream content)
			{
				if (afterStepExecute != null)
					afterStepExecute(this, new ContentEventArgs(content));
			}
			#endregion
		}

		public class SimProjectStep : Step
		{
			/// <summary>
			/// With an empty suffix the request goes to ServerRoot itself, so the configuration
			/// path set by SimProjectStepHandler is the whole endpoint.
			/// </summary>
			private const string stepSuffix = "";

			public SimProjectStep(Arm arm, X509Certificate2 x509)
				: base(arm, x509)
			{
			}

			/// <summary>
			/// Unlike HelloStep, this step keeps whatever arguments the UrlConstructor already
			/// holds and leaves the default proxy in place.
			/// </summary>
			public override void Execute(UrlConstructor urlConstructor)
			{
				// генерируем ссылку для отправки
				var simProjectUrl = urlConstructor.Construct(stepSuffix);

				// проверка ссылки
				if (String.IsNullOrEmpty(simProjectUrl))
				{
					// сгенерирована плохая ссылка для simproject
					throw new AppSyncException("error_sync_##_badsimprojecturl");
				}

				log.Info("simproject url: " + simProjectUrl);
				OnBeforeSimProjectRequest(simProjectUrl);

				// отправляем на сервер рекваест
				var simprojectRequ = (HttpWebRequest)WebRequest.Create(simProjectUrl);
				simprojectRequ.Method = "GET";
				simprojectRequ.Timeout = timeOut;

				// если соединение по https то добавляем сертификат к рекваесту
				if (urlConstructor.Cdbproto.Equals("https"))
					simprojectRequ.ClientCertificates.Add(x509);

				// получение ответа
				var simprojectResponse = (HttpWebResponse)simprojectRequ.GetResponse();
				if (simprojectResponse == null)
					// нет ответа сервера на запрос simproject
					throw new AppSyncException("error_sync_##_simprojectresponse");

				if (simprojectResponse.StatusCode != HttpStatusCode.OK)
					// плохой ответ сервера на запрос simproject
					throw new AppSyncException("error_sync_##_simprojectbadresponse");

				OnAfterSimProjectRequest(simprojectResponse.GetResponseStream());

				simprojectResponse.Close();
			}
			
			#region events
			private event BeforeStepExecuteEventHandler beforeStepExecute;

			public event BeforeStepExecuteEventHandler BeforeStepExecute
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add
				{
					beforeStepExecute += value;
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove
				{
					beforeStepExecute -= value;
				}
			}

			public virtual void OnBeforeSimProjectRequest(string url)
			{
				if (beforeStepExecute != null)
					beforeStepExecute(this, new ConnectionEventArgs(url));
			}
			
			
			private event AfterStepExecuteEventHandler afterStepExecute;

			public event AfterStepExecuteEventHandler AfterStepExecute
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add
				{
					afterStepExecute += value;
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove
				{
					afterStepExecute -= value;
				}
			}

			public virtual void OnAfterSimProjectRequest(Stream content)
			{
				if (afterStepExecute != null)
					afterStepExecute(this, new ContentEventArgs(content));
			}
			#endregion
		}
		public class IcodStep : Step
		{
			private string stepSuffix = "icod";

			public IcodStep(Arm arm, X509Certificate2 x509)
				: base(arm, x509)
			{
			}

			public IcodStep(Arm arm, X509Certificate2 x509, string stepSuffix)
				: base(arm, x509)
			{
				this.stepSuffix = stepSuffix;
			}

			public override void Execute(UrlConstructor urlConstructor)
			{
				// The arm arguments replace the query, discarding any arguments set by an earlier
				// sim-project request on the same constructor.
				urlConstructor.Update(args);
				var icodUrl = urlConstructor.Construct(stepSuffix);

				if (String.IsNullOrEmpty(icodUrl))
				{
					// сгенерирована плохая ссылка для icod
					throw new AppSyncException("error_sync_##_badicodurl");
				}

				OnBeforeIcodRequest(icodUrl);

				// отправляем на сервер рекваест
				var icod = (HttpWebRequest)WebRequest.Create(icodUrl);
				icod.Method = "GET";
				icod.Timeout = timeOut;

				// если соединение по https то добавляем сертификат к рекваесту
				if (urlConstructor.Cdbproto.Equals("https"))
					icod.ClientCertificates.Add(x509);

				// получение ответа
				var icodResponse = (HttpWebResponse)icod.GetResponse();
				if (icodResponse == null)
					// нет ответа сервера на запрос icod
					throw new AppSyncException("error_sync_##_icodnoresponse");

				if (icodResponse.StatusCode != HttpStatusCode.OK)
					// плохой ответ сервера на запрос icod
					throw new AppSyncException("error_sync_##_icodbadresponse");

				// The handler copies the whole stream into memory before this call returns.
				OnAfterIcodRequest(icodResponse.GetResponseStream());
			}

			#region events
			private event BeforeStepExecuteEventHandler beforeStepExecute;

			public event BeforeStepExecuteEventHandler BeforeStepExecute
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add
				{
					beforeStepExecute += value;
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove
				{
					beforeStepExecute -= value;
				}
			}

			public virtual void OnBeforeIcodRequest(string url)
			{
				if (beforeStepExecute != null)
					beforeStepExecute(this, new ConnectionEventArgs(url));
			}
			
			
			private event AfterStepExecuteEventHandler afterStepExecute;

			public event AfterStepExecuteEventHandler AfterStepExecute
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add
				{
					afterStepExecute += value;
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove
				{
					afterStepExecute -= value;
				}
			}

			public virtual void OnAfterIcodRequest(Stream content)
			{
				if (afterStepExecute != null)
					afterStepExecute(this, new ContentEventArgs(content));
			}
			#endregion
		}
		public class VersionStep : Step
		{
			/// <summary>
			/// The default matches GetVersionSuffix. VersionStepHandler uses the three-argument
			/// constructor, which takes the suffix from that virtual method.
			/// </summary>
			private string stepSuffix = "desktopversion";

			public VersionStep(Arm arm, X509Certificate2 x509)
				: base(arm, x509)
			{
			}

			public VersionStep(Arm arm, X509Certificate2 x509, string stepSuffix 
				) : base(arm, x509)
			{
				this.stepSuffix = stepSuffix;
			}

			public override void Execute(UrlConstructor urlConstructor)
			{
				urlConstructor.Update(args);
				var versionUrl = urlConstructor.Construct(stepSuffix);

				if (String.IsNullOrEmpty(versionUrl))
				{
					// сгенерирована плохая ссылка для version
					throw new AppSyncException("error_sync_##_badversionurl");
				}
				OnBeforeVersionRequest(versionUrl);

				// отправляем на сервер рекваест
				var version = (HttpWebRequest)WebRequest.Create(versionUrl);
				version.Method = "GET";
				version.Timeout = timeOut;

				// если соединение по https то добавляем сертификат к рекваесту
				if (urlConstructor.Cdbproto.Equals("https"))
					version.ClientCertificates.Add(x509);

				// получение ответа
				var versionResponse = (HttpWebResponse)version.GetResponse();
				if (versionResponse == null)
					// нет ответа сервера на запрос version
					throw new AppSyncException("error_sync_##_versionnoresponse");

				if (versionResponse.StatusCode != HttpStatusCode.OK)
					// плохой ответ сервера на запрос version
					throw new AppSyncException("error_sync_##_versionbadresponse");

				OnAfterVersionRequest(versionResponse.GetResponseStream());

				versionResponse.Close();
			}

			#region events
			private event BeforeStepExecuteEventHandler beforeStepExecute;

			public event BeforeStepExecuteEventHandler BeforeStepExecute
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add
				{
					beforeStepExecute += value;
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove
				{
					beforeStepExecute -= value;
				}
			}

			public virtual void OnBeforeVersionRequest(string url)
			{
				if (beforeStepExecute != null)
					beforeStepExecute(this, new ConnectionEventArgs(url));
			}
			
			
			private event AfterStepExecuteEventHandler afterStepExecute;

			public event AfterStepExecuteEventHandler AfterStepExecute
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add
				{
					afterStepExecute += value;
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove
				{
					afterStepExecute -= value;
				}
			}

			public virtual void OnAfterVersionRequest(Stream content)
			{
				if (afterStepExecute != null)
					afterStepExecute(this, new ContentEventArgs(content));
			}
			#endregion
		}

		public class ChangesStep : Step
		{
			private string stepSuffix = "changes";

			public ChangesStep(Arm arm, X509Certificate2 x509)
				: base(arm, x509)
			{
			}

			public ChangesStep(Arm arm, X509Certificate2 x509, string suffix)
				: base(arm, x509)
			{
				stepSuffix = suffix;
			}

			public override void Execute(UrlConstructor urlConstructor)
			{
				urlConstructor.Update(args);
				// AddParams adds to the dictionary that Update just installed, which is this
				// step's own args. lastKnownChange comes from the first ArmSyncInfos entry, or 0
				// when the arm has no history; for example, an entry with LastChangeId 42 adds
				// lastKnownChange=42.
				urlConstructor.AddParams(
					new Dictionary<string, string>
					{
						{
							"lastKnownChange", (arm.ArmSyncInfos != null && arm.ArmSyncInfos.Count > 0 && arm.ArmSyncInfos[0] != null)
							                   	? arm.ArmSyncInfos[0].LastChangeId.ToString() : "0"
						}
					});

				var changesUrl = urlConstructor.Construct(stepSuffix);
				if (String.IsNullOrEmpty(changesUrl))
				{
					// сгенерирована плохая ссылка для changes
					throw new AppSyncException("error_sync_##_badchangesurl");
				}
				// UrlConstructor holds the same dictionary, so removing the key here also removes
				// it from the constructor's arguments. SaveStep reuses that constructor without
				// calling Update, so its URL carries no lastKnownChange. AddParams would also
				// throw on the duplicate key if this step ran again with the key still present.
				args.Remove("lastKnownChange");
				OnBeforeChangesStepRequest(changesUrl);

				// отправляем на сервер рекваест
				var changes = (HttpWebRequest)WebRequest.Create(changesUrl);
				changes.Method = "GET";
				changes.Timeout = timeOut;

				// если соединение по https то добавляем сертификат к рекваесту
				if (urlConstructor.Cdbproto.Equals("https"))
					changes.ClientCertificates.Add(x509);

				// получение ответа
				var changesResponse = (HttpWebResponse)changes.GetResponse();
				if (changesResponse == null)
					// нет ответа сервера на запрос changes
					throw new AppSyncException("error_sync_##_changesnoresponse");

				if (changesResponse.StatusCode != HttpStatusCode.OK)
					// плохой ответ сервера на запрос changes
					throw new AppSyncException("error_sync_##_changesbadresponse");

				OnAfterChangesStepRequest(changesResponse.GetResponseStream());

				changesResponse.Close();
			}

			#region events
			private event BeforeStepExecuteEventHandler beforeStepExecute;

			public event BeforeStepExecuteEventHandler BeforeStepExecute
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add
				{
					beforeStepExecute += value;
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove
				{
					beforeStepExecute -= value;
				}
			}

			public virtual void OnBeforeChangesStepRequest(string url)
			{
				if (beforeStepExecute != null)
					beforeStepExecute(this, new ConnectionEventArgs(url));
			}
			
			
			private event AfterStepExecuteEventHandler afterStepExecute;

			public event AfterStepExecuteEventHandler AfterStepExecute
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add
				{
					afterStepExecute += value;
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove
				{
					afterStepExecute -= value;
				}
			}

			public virtual void OnAfterChangesStepRequest(Stream content)
			{
				if (afterStepExecute != null)
					afterStepExecute(this, new ContentEventArgs(content));
			}
			#endregion
		}


		public class SaveStep : Step
		{
			private string stepSuffix = "save";

			public SaveStep(Arm arm, X509Certificate2 x509)
				: base(arm, x509)
			{
			}

			public SaveStep(Arm arm, X509Certificate2 x509, string suffix)
				: base(arm, x509)
			{
				stepSuffix = suffix;
			}

			/// <summary>
			/// An overload rather than an override. It does not call Update, so the query string is
			/// whatever the UrlConstructor already holds; in DoSync that is the arm arguments left
			/// by ChangesStep on the same instance.
			/// </summary>
			public void Execute(UrlConstructor urlConstructor, string postData)
			{
				var saveUrl = urlConstructor.Construct(stepSuffix);

				if (String.IsNullOrEmpty(saveUrl))
				{
					// сгенерирована плохая ссылка для save
					throw new AppSyncException("error_sync_##_badsaveurl");
				}
				OnBeforeSaveStepRequest(saveUrl);

				// отправляем на сервер рекваест
				var save = (HttpWebRequest)WebRequest.Create(saveUrl);
				save.Proxy = null;
				save.Method = "POST";
				// 600000 ms, that is ten minutes, instead of the shared timeOut.
				save.Timeout = 600000;
				// если соединение по https то добавляем сертификат к рекваесту
				if (urlConstructor.Cdbproto.Equals("https"))
					save.ClientCertificates.Add(x509);

				// The body is a single form field: certBody followed by the URL-encoded text, so
				// the text a b becomes certBody=a+b. ContentLength must equal the UTF-8 byte count
				// written below.
				string postBody = HttpUtility.UrlEncode(postData);
				byte[] byteArray = Encoding.UTF8.GetBytes("certBody=" + postBody);

				save.ContentType = "application/x-www-form-urlencoded";
				save.ContentLength = byteArray.Length;

				Stream postStream = save.GetRequestStream();
				postStream.Write(byteArray, 0, byteArray.Length);
				postStream.Close();

				// получение ответа
				var saveResponse = (HttpWebResponse)save.GetResponse();
				if (saveResponse == null)
					// нет ответа сервера на запрос save
					throw new AppSyncException("error_sync_##_postcertnoresponse");

				if (saveResponse.StatusCode != HttpStatusCode.OK)
					// плохой ответ сервера на запрос save
					throw new AppSyncException("error_sync_##_postcertbadresponse");

				OnAfterSaveStepRequest(saveResponse.GetResponseStream());
				saveResponse.Close();
			}

			#region events
			private event BeforeStepExecuteEventHandler beforeStepExecute;

			public event BeforeStepExecuteEventHandler BeforeStepExecute
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add
				{
					beforeStepExecute += value;
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove
				{
					beforeStepExecute -= value;
				}
			}

			public virtual void OnBeforeSaveStepRequest(string url)
			{
				if (beforeStepExecute != null)
					beforeStepExecute(this, new ConnectionEventArgs(url));
			}
			
			
			private event AfterStepExecuteEventHandler afterStepExecute;

			public event AfterStepExecuteEventHandler AfterStepExecute
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add
				{
					afterStepExecute += value;
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove
				{
					afterStepExecute -= value;
				}
			}

			public virtual void OnAfterSaveStepRequest(Stream content)
			{
				if (afterStepExecute != null)
					afterStepExecute(this, new ContentEventArgs(content));
			}
			#endregion
		}

		public class RestoreStep : Step
		{
			private string stepSuffix = "restore";

			public RestoreStep(Arm arm, X509Certificate2 x509)
				: base(arm, x509)
			{
			}
			public RestoreStep(Arm arm, X509Certificate2 x509, string stepSuffix)
				: base(arm, x509)
			{
				this.stepSuffix = stepSuffix;
			}

			public override void Execute(UrlConstructor urlConstructor)
			{
				urlConstructor.Update(args);
				// Arm arguments replace the query, as in the icod step that DoRestore runs just
				// before.
				var restoreUrl = urlConstructor.Construct(stepSuffix);

				if (String.IsNullOrEmpty(restoreUrl))
				{
					// сгенерирована плохая ссылка для restore
					throw new AppSyncException("error_sync_##_badrestoreurl");
				}
				OnBeforeRestoreStepRequest(restoreUrl);

				HttpWebResponse restoreResponse;
				try
				{
					// отправляем на сервер запрос на создание резервной копии
					var restore = (HttpWebRequest)WebRequest.Create(restoreUrl);
					restore.Method = "GET";
					restore.Timeout = timeOut;

					// если соединение по https то добавляем сертификат к рекваесту
					if (urlConstructor.Cdbproto.Equals("https"))
						restore.ClientCertificates.Add(x509);

					// подключается к серверу
					restoreResponse = (HttpWebResponse)restore.GetResponse();
				}
				catch (WebException ex)
				{
					// Only creating the request and GetResponse are inside this try. A
					// WebException from them leaves this method as AppSyncConnectionException, not
					// as a WebException.
					throw new AppSyncConnectionException("error_sync_##_connectionerror", ex);
				}

				if (restoreResponse == null)
					// нет ответа сервера на запрос синхронизации
					throw new AppSyncException("error_sync_##_restore_noresponse");

				if (restoreResponse.StatusCode != HttpStatusCode.OK)
					// плохой ответ сервера на запрос синронизации
					throw new AppSyncException("error_sync_##_restore_badresponse");

				// обрабатывается ответ сервера
				OnAfterRestoreStepRequest(restoreResponse.GetResponseStream());

				restoreResponse.Close();
			}

			#region events
			private event BeforeStepExecuteEventHandler beforeStepExecute;

			public event BeforeStepExecuteEventHandler BeforeStepExecute
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add
				{
					beforeStepExecute += value;
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove
				{
					beforeStepExecute -= value;
				}
			}

			public virtual void OnBeforeRestoreStepRequest(string url)
			{
				if (beforeStepExecute != null)
					beforeStepExecute(this, new ConnectionEventArgs(url));
			}
			
			
			private event AfterStepExecuteEventHandler afterStepExecute;

			public event AfterStepExecuteEventHandler AfterStepExecute
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add
				{
					afterStepExecute += value;
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove
				{
					afterStepExecute -= value;
				}
			}

			public virtual void OnAfterRestoreStepRequest(Stream content)
			{
				if (afterStepExecute != null)
					afterStepExecute(this, new ContentEventArgs(content));
			}
			#endregion
		}

		/// <summary>
		/// шаг загрузки справочника
		/// </summary>
		public class ReferenceFileStep : Step
		{
			public ReferenceFileStep(Arm arm, X509Certificate2 x509)
				: base(arm, x509)
			{
			}

			public void Execute(UrlConstructor urlConstructor, FileVersion fileVersion)
			{
				var url = urlConstructor.ServerRoot;
				OnBeforeReferenceFileRequest(url);

				// проверка ссылки
				if (url == null || url.Trim().Equals(""))
				{
					// сгенерирована плохая ссылка для справочника
					throw new AppSyncException("error_sync_##_bad" + fileVersion.name + "url");
				}

				// отправляем на сервер рекваест
				var request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = "GET";
				// Five times the shared timeout, 125000 ms, for reference file downloads.
				request.Timeout = timeOut * 5;

				// если соединение по https то добавляем сертификат к рекваесту
				if (urlConstructor.Cdbproto.Equals("https"))
					request.ClientCertificates.Add(x509);

				// получение ответа
				var response = (HttpWebResponse)request.GetResponse();
				if (response == null)
					// нет ответца сервера на запрос обновлений справочников
					throw new AppSyncException("error_sync_##_" + fileVersion.name + "noresponse");

				if (response.StatusCode != HttpStatusCode.OK)
					// плохой ответ сервера на запрос обновленеий справочников
					throw new AppSyncException("error_sync_##_" + fileVersion.name + "badresponse");

				// The FileVersion travels with the stream so the handler knows which reference it
				// received.
				OnAfterReferenceFileRequest(response.GetResponseStream(), fileVersion);

				response.Close();
			}

			#region events
			private event BeforeStepExecuteEventHandler beforeStepExecute;

			public event BeforeStepExecuteEventHandler BeforeStepExecute
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add
				{
					beforeStepExecute += value;
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove
				{
					beforeStepExecute -= value;
				}
			}

			public virtual void OnBeforeReferenceFileRequest(string url)
			{
				if (beforeStepExecute != null)
					beforeStepExecute(this, new ConnectionEventArgs(url));
			}


			private event AfterStepExecuteRecieveFileEventHandler afterStepExecute;

			public event AfterStepExecuteRecieveFileEventHandler AfterStepExecute
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add
				{
					afterStepExecute += value;
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove
				{
					afterStepExecute -= value;
				}
			}

			public virtual void OnAfterReferenceFileRequest(Stream content, FileVersion fileVersion)
			{
				if (afterStepExecute != null)
					afterStepExecute(this, new ReferenceFileRecieveEventArgs(content, fileVersion));
			}
			#endregion
		}

		/// <summary>
		/// шаг загрузки программы updater-а
		/// </summary>
		public class ProgramFileStep : Step
		{
			public ProgramFileStep(Arm arm, X509Certificate2 x509)
				: base(arm, x509)
			{
			}

			public void Execute(UrlConstructor urlConstructor, FileVersion fileVersion)
			{
				// Same URL rule as ReferenceFileStep: the path given to the constructor is the
				// whole request target.
				var url = urlConstructor.ServerRoot;
				OnBeforeProgramFileRequest(url);
				log.Info("Get program url: " + url);
				// проверка ссылки
				if (url == null || url.Trim().Equals(""))
				{
					// сгенерирована плохая ссылка для программы
					throw new AppSyncException("error_sync_##_bad_" + fileVersion.name + "url");
				}

				// отправляем на сервер рекваест
				var request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = "GET";
				request.Timeout = timeOut;

				// если соединение по https то добавляем сертификат к рекваесту
				if (urlConstructor.Cdbproto.Equals("https"))
					request.ClientCertificates.Add(x509);

				HttpWebResponse response;
				// Any failure of GetResponse, including an HTTP error status, is reported as
				// updateprogramfile_notfound.
				try
				{
					// получение ответа
					response = (HttpWebResponse)request.GetResponse();
				}
				catch(Exception e)
				{
					throw new AppSyncException("error_sync_##_updateprogramfile_notfound", e);
				}
				

				if (response == null)
					// нет ответца сервера на запрос обновлений программы
					throw new AppSyncException("error_sync_##_" + fileVersion.name + "noresponse");

				if (response.StatusCode != HttpStatusCode.OK)
					// плохой ответ сервера на запрос обновления программы
					throw new AppSyncException("error_sync_##_" + fileVersion.name + "badresponse");

				OnAfterProgramFileRequest(response.GetResponseStream(), fileVersion, this.GetFileNameFromUrl(url));

				response.Close();
			}

			private string GetFileNameFromUrl(string url)
			{
				var urlParts = url.Split('/');
				if (urlParts.Length == 0) return string.Empty;
				return urlParts[urlParts.Length - 1];
			}
			
			
			#region events
			private event BeforeStepExecuteEventHandler beforeStepExecute;

			public event BeforeStepExecuteEventHandler BeforeStepExecute
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add
				{
					beforeStepExecute += value;
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove
				{
					beforeStepExecute -= value;
				}
			}

			public virtual void OnBeforeProgramFileRequest(string url)
			{
				if (beforeStepExecute != null)
					beforeStepExecute(this, new ConnectionEventArgs(url));
			}


			private event AfterStepExecuteRecieveUpdateFileEventHandler afterStepExecute;

			public event AfterStepExecuteRecieveUpdateFileEventHandler AfterStepExecute
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add
				{
					afterStepExecute += value;
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove
				{
					afterStepExecute -= value;
				}
			}

			public virtual void OnAfterProgramFileRequest(Stream content, FileVersion fileVersion, string fileName)
			{
				if (afterStepExecute != null)
					afterStepExecute(this, new ProgramUpdateFileRecieveEventArgs(content, fileVersion, fileName));
			}
			#endregion
		}

		/// <summary>
		/// шаг загрузки xsd-файла
		/// </summary>
		public class XsdFileStep : Step
		{
			public XsdFileStep(Arm arm, X509Certificate2 x509)
				: base(arm, x509)
			{
			}

			public void Execute(UrlConstructor urlConstructor, FileVersion fileVersion)
			{
				// Same URL rule as ReferenceFileStep, but with the plain shared timeout.
				var url = urlConstructor.ServerRoot;
				OnBeforeXsdFileRequest(url);

				// проверка ссылки
				if (url == null || url.Trim().Equals(""))
				{
					// сгенерирована плохая ссылка для xsd-файла
					throw new AppSyncException("error_sync_##_bad" + fileVersion.name + "url");
				}

				// отправляем на сервер рекваест
				var request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = "GET";
				request.Timeout = timeOut;

				// если соединение по https то добавляем сертификат к рекваесту
				if (urlConstructor.Cdbproto.Equals("https"))
					request.ClientCertificates.Add(x509);

				// получение ответа
				var response = (HttpWebResponse)request.GetResponse();
				if (response == null)
					// нет ответца сервера на запрос xsd-файла
					throw new AppSyncException("error_sync_##_" + fileVersion.name + "noresponse");

				if (response.StatusCode != HttpStatusCode.OK)
					// плохой ответ сервера на запрос xsd-файла
					throw new AppSyncException("error_sync_##_" + fileVersion.name + "badresponse");

				OnAfterXsdFileRequest(response.GetResponseStream(), fileVersion);

				response.Close();
			}

			#region events
			private event BeforeStepExecuteEventHandler beforeStepExecute;

			public event BeforeStepExecuteEventHandler BeforeStepExecute
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add
				{
					beforeStepExecute += value;
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove
				{
					beforeStepExecute -= value;
				}
			}

			public virtual void OnBeforeXsdFileRequest(string url)
			{
				if (beforeStepExecute != null)
					beforeStepExecute(this, new ConnectionEventArgs(url));
			}


			private event AfterStepExecuteRecieveFileEventHandler afterStepExecute;

			public event AfterStepExecuteRecieveFileEventHandler AfterStepExecute
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add
				{
					afterStepExecute += value;
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove
				{
					afterStepExecute -= value;
				}
			}

			public virtual void OnAfterXsdFileRequest(Stream content, FileVersion fileVersion)
			{
				if (afterStepExecute != null)
					afterStepExecute(this, new ReferenceFileRecieveEventArgs(content, fileVersion));
			}
			#endregion
		}
		#endregion

		#region url

		public class UrlConstructor
		{
			// collection has type: <args, value>
			private IDictionary<string, string> _args = new Dictionary<string, string>();

			private string _cdbproto;
			private string _cdbRoot;
			private string _cdbPort;
			private string _cdbPath;
			private string _stepSuffix;

			public string Cdbproto
			{
				get { return _cdbproto;}
			}

			public IDictionary<string, string> Args
			{
				get { return _args; }
				set { _args = value; }
			}

			/// <summary>
			/// Both constructors start with https and take the server address and port from the
			/// icod. Only the Update overloads taking a ProtoCfgInfo switch to another protocol,
			/// host, port or path.
			/// </summary>
			public UrlConstructor(IcodInfo icodInfo)
			{
				_cdbproto = "https";
				_cdbRoot = _cdbproto + "://" + icodInfo.serverAddr;
				_cdbPort = icodInfo.serverPort.ToString();
				// /sync/ is the path used when none is given.
				_cdbPath = "/sync/";
			}

			public UrlConstructor(IcodInfo icodInfo, string path)
			{
				_cdbproto = "https";
				_cdbRoot = _cdbproto + "://" + icodInfo.serverAddr;
				_cdbPort = icodInfo.serverPort.ToString();
				_cdbPath = path;
			}

			public string ServerRoot
			{
				// _stepSuffix is null until Construct runs, and concatenating null adds nothing,
				// so a fresh constructor returns just root, port and path.
				get { return _cdbRoot + ":" + _cdbPort + _cdbPath + _stepSuffix; }
			}

			/// <summary>
			/// Joins the arguments into a query: '?' before the first pair and '&amp;' before each
			/// following one. For example, tppn=5 and plcn=2 give ?tppn=5&amp;plcn=2, and no
			/// arguments give an empty string. Values are appended as they are, without URL
			/// encoding.
			/// </summary>
			private string BindArgs()
			{
				var bindArgs = string.Empty;
				if (_args.Count() > 0) bindArgs += "?";
				foreach (var pair in _args)
				{
					// KeyValuePair compares by key and value, and dictionary keys are unique, so
					// only the first pair matches here.
					if (_args.First().Equals(pair))
					{
						bindArgs += pair.Key + "=" + pair.Value;
					}
					else
					{
						bindArgs += "&" + pair.Key + "=" + pair.Value;
					}
				}
				return bindArgs;
			}

			public string Construct(string stepSuffix)
			{
				// The suffix is kept in the field, so ServerRoot includes it afterwards;
				// HelloStep's log line reads it that way.
				_stepSuffix = stepSuffix;
				return ServerRoot + BindArgs();
			}

			public void Update(IDictionary<string, string> args)
			{
				// Keeps a reference to the caller's dictionary rather than a copy, so later
				// changes to that dictionary, such as ChangesStep's Remove, show up in the URL.
				_args = args;
			}

			public void Update(ProtoCfgInfo protoCfgInfo, IDictionary<string, string> args)
			{
				_cdbproto = protoCfgInfo.proto;
				_cdbRoot = _cdbproto + "://" + protoCfgInfo.host;
				_cdbPort = protoCfgInfo.port.ToString();
				_cdbPath = protoCfgInfo.path;
				// Also replaces the arguments; SimProjectStepHandler uses this overload.
				_args = args;
			}

			public void Update(ProtoCfgInfo protoCfgInfo)
			{
				_cdbproto = protoCfgInfo.proto;
				_cdbRoot = _cdbproto + "://" + protoCfgInfo.host;
				_cdbPort = protoCfgInfo.port.ToString();
				_cdbPath = protoCfgInfo.path;
			}
			
			/// <summary>
			/// Adds into the current dictionary, which after Update is the caller's own object.
			/// Dictionary.Add throws on a key that is already present.
			/// </summary>
			public void AddParams(IDictionary<string, string> args)
			{
				foreach (KeyValuePair<string, string> arg in args)
				{
					_args.Add(arg);
				}
			}
		}

		#endregion

		/// <summary>
		/// Requests sim-project data from every entry of the hello response's simCfg list, not just
		/// the first that answers. A WebException from one server is logged and the next is tried,
		/// while other exceptions end the loop. The hello itself is sent with the sim certificate.
		/// </summary>
		public void GetSimProjectFromCdb(IDictionary<String, String> args)
		{
			// загрузить сертификат из хранилища securiti
			X509Certificate2 x509 = GetSecurityCertificate(_simCertificateSecurityName);
			
			var url = new UrlConstructor(_currentArm.ArmIcod.IcodInfo);

			// подключение к серверу для получения hello
			try
			{
				HelloStepHandler(url, x509);
			}
			catch (WebException wex)
			{
				throw new AppSyncConnectionException("error_sync_##_connectionerror", wex);
			}

			// перебор для серверов из файла только сервера настроенные на работу с hello
			foreach (ProtoCfgInfo cdbServerConfig in helloResponse.simCfg)
			{
				try
				{
					SimProjectStepHandler(cdbServerConfig, args, url, x509);
				}
				catch (WebException wex)
				{
					log.Error("simprogect error connection", wex);
					
				}
			}
		}
		
		
		/// <summary>
		/// Runs one online synchronization. After the hello, the cdbCfg configurations are tried in
		/// order, and the first one on which the chain completes ends the loop: icod, version, XSD
		/// files, changes, save, reference files, then the version check and the program file. A
		/// WebException moves on to the next configuration, and on the last one becomes
		/// AppSyncConnectionException; any other exception leaves DoSync at once.
		/// </summary>
		public void DoSync()
		{
			// The stopwatch stops after the save step, so the logged time covers hello through
			// save but not the reference and program downloads.
			var timer = new Stopwatch();
			timer.Start();
			
			// без пути для скачиваения программы обновления
			programUpdateFilePath = String.Empty;
			
			// загрузить сертификат из хранилища securiti
			X509Certificate2 x509 = GetSecurityCertificate(_certificateSecurityName);

			// Built from the arm's icod for the hello; IcodStepHandler later repoints it to the
			// configuration being tried.
			var url = new UrlConstructor(_currentArm.ArmIcod.IcodInfo);

			// подключение к серверу для получения hello
			try
			{
				HelloStepHandler(url, x509);
			}
			catch (WebException wex)
			{
				throw new AppSyncConnectionException("error_sync_##_connectionerror", wex);
			}
			
			// перебор серверов полученных из hello
			int number = 0;
			
			// OnAfterHelloStepExecute refused an empty cdbCfg, so once the hello succeeds the loop
			// runs at least once.
			foreach (ProtoCfgInfo cdbServerConfig in helloResponse.cdbCfg)
			{
				try
				{
					// Counts attempts, so the catch can tell whether this was the last
					// configuration.
					number++;
					
					// обработка icoda с сервера
					IcodStepHandler(cdbServerConfig, url, x509);
					// The version step comes right after the icod step, so its arguments carry the
					// key of the refreshed arm.
					VersionStepHandler(url, x509);

					// получает список xsd-файлов, которые следует скачать
					var xsdFileVersions = GetListXsdForUpdate(versionResponse.GetXsdVersion());

					// загружает каждый xsd-файл из списка новых справочников
					foreach (var xsdFileVersion in xsdFileVersions)
					{
						// Each file gets a UrlConstructor whose path is the file's url, so
						// XsdFileStep requests that path on the icod's server and port.
						url = new UrlConstructor(_currentArm.ArmIcod.IcodInfo, xsdFileVersion.url);
						XsdFileStepHandler(url, x509, xsdFileVersion);						
					}
					
					// A fresh constructor on the default /sync/ path of the icod's server, not the
					// cdbCfg configuration used for icod and version. Both changes and save use
					// it.
					url = new UrlConstructor(_currentArm.ArmIcod.IcodInfo);
					ChangesStepHandler(url, x509);
					SaveStepHandler(url, x509);

					timer.Stop();
					log.Info(string.Format("Total Sync-time: {0}", timer.Elapsed));

					// получает список справочников, которые следует скачать
					var referenceFileVersions = GetListReferencesForUpdate(versionResponse.GetReferencesVersion());

					// загружает каждый справочник из списка новых справочников
					foreach (var referenceFileVersion in referenceFileVersions)
					{
						// Same per-file URL rule as the XSD downloads, on the icod's server and
						// port.
						url = new UrlConstructor(_currentArm.ArmIcod.IcodInfo, referenceFileVersion.url);
						ReferenceFileStepHandler(url, x509, referenceFileVersion);
					}

					// если версия обновляющей программы совпадает с версией арма, то загружается updater,
					// в противном случае загружается инсталлятор

					// получаем версию исполняемого файла
					var programArmFileVersion = versionResponse.GetArmFileVersion();
					// получаем из version.xml файл обновляющей программы
					var updaterArmFileVersion = versionResponse.GetUpdateArmFileVersion();
					
					// проверяем версию ARM с версией обновления 
					var isUpdatable = CheckVersion4Update(_currentArm.Version, programArmFileVersion.version);
					// если файл обновления запускать не требуется - выходим из цикла
					if (isUpdatable == false) break;
					
					// версия арма и версия обновления соответствуют: выкачиваем файл обновления
					if(updaterArmFileVersion != null
					   && updaterArmFileVersion.version == _currentArm.Version)
					{
						// запускаем обновлятор (версия обновления совпадает с версией арма)
						var updaterProgamUrl = GetProgramFilePath(programArmFileVersion, "updater");
						// Reached when the server's updater version equals the arm version, so
						// GetProgramFilePath builds the updater name; otherwise the else branch
						// requests the setup installer. In both cases the FileVersion passed on is
						// the program file's version, not the updater's.
						url = new UrlConstructor(_currentArm.ArmIcod.IcodInfo, updaterProgamUrl);
						ProgramFileStepHandler(url, x509, programArmFileVersion);
					}
					else
					{
						var installerProgramUrl = GetProgramFilePath(programArmFileVersion, "setup");
						url = new UrlConstructor(_currentArm.ArmIcod.IcodInfo, installerProgramUrl);
						ProgramFileStepHandler(url, x509, programArmFileVersion);
					}
					// Reached after a full pass on one configuration, so the remaining
					// configurations are not contacted.
					break;
				}
				catch (WebException wbex)
				{
					// если перебор серверов закончен, ошибка выбрасывается вовне
					if (number == helloResponse.cdbCfg.Count)
					{
						// Example: with three configurations, failures on the first two continue
						// the loop, and a failure on the third throws here.
						throw new AppSyncConnectionException("error_sync_##_connectionerror", wbex);
					}
					continue;
				}
			}
		}

		/// <summary>
		/// Builds the download path as the url, a slash, the GetArmTypeStr value, an underscore and
		/// the installation type, then _x64 in a 64-bit process, then an underscore and the version
		/// with dots turned into underscores, then .exe. For example, url /dl, type arm, kind
		/// setup, a 64-bit process and version 3.4 give /dl/arm_setup_x64_3_4.exe.
		/// </summary>
		private string GetProgramFilePath(FileVersion programArmFileVersion, string installationType)
		{
			var path = programArmFileVersion.url;

			if (!path.EndsWith("/")) path = path + "/";

			path = path + GetArmTypeStr();
			path = path + "_" + installationType;
			if (Is64Bit()) path = path + "_x64";
			path = path + "_" + programArmFileVersion.version.Replace('.', '_');
			path = path + ".exe";

			return path;
		}

		/// <summary>
		/// Reports the bitness of the running process, not of the operating system; a 32-bit
		/// process on a 64-bit system returns false.
		/// </summary>
		private static bool Is64Bit()
		{
			// 32-bit pointer size = 4 bytes
			// 64-bit pointer size = 8 bytes
			return (IntPtr.Size == 8);
		}
		
		
		// true: файл может быть обновлен, false: - файл обновлять нежелательно
		protected bool CheckVersion4Update(string currentVersion, string nextVersion)
		{
			// Both versions must have exactly two dot-separated parts. Majors are compared first:
			// 2.5 against 3.0 gives true, 3.10 against 3.9 gives false because 10 is more than 9,
			// and equal versions give false.
			var current = currentVersion.Split('.');
			var update = nextVersion.Split('.');

			if (current.Length != 2)
				throw new AppSyncException("error_sync_##_checkversion_wrongcurrentversion");
			
			if (update.Length != 2)
				throw new AppSyncException("error_sync_##_checkversion_wrongupdateversion");

			int currMajor;
			var done = Int32.TryParse(current[0], out currMajor);
			if (!done)
				throw new AppSyncException("error_sync_##_checkversion_wrongcurrentversion");
			
			int updMajor;
			done = Int32.TryParse(update[0], out updMajor);
			if (!done)
				throw new AppSyncException("error_sync_##_checkversion_wrongupdateversion");
			
			// When the majors differ, the result is decided here and the minor parts are never
			// parsed.
			if (currMajor < updMajor) return true;
			if (currMajor > updMajor) return false;
			
			int currMinor;
			done = Int32.TryParse(current[1], out currMinor);
			if (!done)
				throw new AppSyncException("error_sync_##_checkversion_wrongcurrentversion");
			
			int updMinor;
			done = Int32.TryParse(update[1], out updMinor);
			if (!done)
				throw new AppSyncException("error_sync_##_checkversion_wrongupdateversion");
			
			if (currMinor < updMinor) return true;
			return false;
		}

		/// <summary>
		/// Sends a restore request. After the hello, the icod step and the restore step run for
		/// each cdbCfg configuration, stopping at the first success. syncZipFilePath is stored
		/// first so the derived restore handler can use it. Only a WebException on the last
		/// configuration becomes a connection error; on earlier ones the loop moves on.
		/// </summary>
		public virtual void DoRestore(string syncZipFilePath)
		{
			// загрузить сертификат из хранилища securiti
			X509Certificate2 x509 = GetSecurityCertificate(_certificateSecurityName);

			var url = new UrlConstructor(_currentArm.ArmIcod.IcodInfo);

			this.syncZipFilePath = syncZipFilePath;

			// подключение к серверу для получения hello
			try
			{
				HelloStepHandler(url, x509);
			}
			catch (WebException ex)
			{
				throw new AppSyncConnectionException("error_sync_##_connectionerror", ex);
			}

			// перебор для серверов из файла только сервера настроенные на работу с hello
			int number = 0;

			foreach (ProtoCfgInfo cdbServerConfig in helloResponse.cdbCfg)
			{
				try
				{
					number++;
					IcodStepHandler(cdbServerConfig, url, x509);
					RestoreStepHandler(url, x509);
					break;
				}
				catch (WebException wbex)
				{
					// если перебор серверов закончен, ошибка выбрасывается вовне
					if (number == helloResponse.cdbCfg.Count)
					{
						throw new AppSyncConnectionException("error_sync_##_connectionerror", wbex);
					}
				}
			}
		}

		/// <summary>
		/// Applies an encrypted offline package instead of contacting a server. It unpacks the
		/// package, validates and saves the contained icod, checks the key expiry on the refreshed
		/// arm, applies the certificate changes, records the sync and updates references from files
		/// in the package. Unlike DoSync, a failing reference is logged and does not stop the
		/// method.
		/// </summary>
		public void DoModifyArm(string modifyFilePath)
		{
			var fileInfo = new FileInfo(modifyFilePath);
			// Only the directory containing the path is checked; a missing file inside it fails
			// later, when DecryptUnzipModifiedFile opens it.
			if(fileInfo == null || !fileInfo.Directory.Exists)
				throw new AppSyncException("error_sync_##_offline_downloadfilepathnotfound");

			var unzippedDir = DecryptUnzipModifiedFile(fileInfo);

			var icodFileBytes = this.GetIcodFile(unzippedDir);
			// The same validation as the online icod step, so a package made for another arm or
			// type is refused.
			IcodInfo newIcodInfo = ValidateNewIcod(icodFileBytes);
			SaveNewArmIcod(icodFileBytes, newIcodInfo);

			_currentArm = GlobalContextService.GetCurrentArm();

			if (DateUtil.EndOfDay(_currentArm.ArmIcod.IcodInfo.keyExpiration).CompareTo(DateTime.Now) < 0)
			{
				throw new AppSyncException("error_arm_is_blocked");
			}
			
			var versionFile = this.GetVersionFile(unzippedDir);
			var certificateChanges = this.GetCertificateChanges(unzippedDir);
			this.MakeCertificateChanges(certificateChanges);
			// Records the sync with the last change id from the package's changes.
			this.SaveNewArmSyncInfo(certificateChanges);
			
			// получает список справочников, которые следует скачать
			var referenceFileVersions = GetListReferencesForUpdate(versionFile.GetReferencesVersion());

			// загружает каждый справочник из списка новых справочников
			foreach (var referenceFileVersion in referenceFileVersions)
			{
				try
				{
					// A reference file missing from the package yields a null stream, which is
					// still passed on. Any exception this causes is caught and logged below.
					var referenceFileStream = this.GetReferenceFile(referenceFileVersion, unzippedDir);
					// Called directly with this as sender: the same handler the online
					// ReferenceFileStep would raise.
					this.OnAfterReferenceFileStepExecute(this, new ReferenceFileRecieveEventArgs(referenceFileStream, referenceFileVersion));
				}
				catch (Exception ex)
				{
					log.Error("Справочник " + referenceFileVersion.name + " не обновлён", ex);
				}
			}
		}

		/// <summary>
		/// Opens the package file named after the reference, or returns null when it does not
		/// exist. The open stream is handed to the caller.
		/// </summary>
		private Stream GetReferenceFile(FileVersion fileVersion, string path)
		{
			var referenceFile = new FileInfo(Path.Combine(path, fileVersion.name));
			if (!referenceFile.Exists)
				return null;
			
			try
			{
				var referenceFileInput = new FileStream(referenceFile.FullName, FileMode.Open, FileAccess.Read);
				return referenceFileInput;
			}
			catch (Exception ex)
			{
				throw new AppSyncException("error_sync_##_cantread_referencefile_" + fileVersion.name, ex);
			}		
		}
		/// <summary>
		/// Returns the server's reference files whose version is higher than the version recorded
		/// for the arm. When the arm has no records, or their count differs from the server list,
		/// records with version 0 are first created for server files not yet known. Every such file
		/// with a server version above 0 is then downloaded.
		/// </summary>
		private IList<FileVersion> GetListReferencesForUpdate(IList<FileVersion> fileVersion)
		{
			IList<FileVersion> referencesForUpdate = new List<FileVersion>();
			
			// если нет справочников
			if ( _currentArm.ArmFileVersion == null 
				|| _currentArm.ArmFileVersion.Count == 0
				|| _currentArm.ArmFileVersion.Count != fileVersion.Count)
			{
				if (_currentArm.ArmFileVersion == null)
					_currentArm.ArmFileVersion = new List<ArmFileVersion>();

				// создать записи справочников в arma_file_versions
				foreach (var fileVer in fileVersion)
				{
					var filteredReferenceVersions = _currentArm.ArmFileVersion.Where(refVersion => refVersion.FileName.Equals(fileVer.name));
					if (filteredReferenceVersions.Count() != 0)
					{
						continue;
					}
					
					// Only names with exactly one dot are registered. Clazz is the capitalised
					// base name followed by the extension, so currency.xml becomes Currencyxml.
					var nameParts = fileVer.name.Split('.');
					if (nameParts.Length != 2)
					{
						continue;
					}
					
					// нет info в базе
					var referenceVersion = new ArmFileVersion
					{
						Arm = _currentArm,
						Clazz = char.ToUpper(nameParts[0][0]) + nameParts[0].Substring(1) + nameParts[1],
						FileName = fileVer.name,
						Version = 0
					};
					// сохранить в базе
					IArmFileVersionManager armFileVersionManager = ArmFileVersionManager.Instance;
					referenceVersion = armFileVersionManager.createModel(referenceVersion);
					_currentArm.ArmFileVersion.Add(referenceVersion);
				}
			}
			

			// сравнить версии справочников на сервере и в базе
			foreach (var referenceVersion in _currentArm.ArmFileVersion)
			{
				// Local records without a server entry are ignored, and when several server
				// entries share a name, only the first counts.
				var refVersionsFilteredByName = fileVersion.Where(version => version.name.Equals(referenceVersion.FileName)).ToList();
				if (refVersionsFilteredByName.Count == 0)
				{
					continue;
				}
				
				// есть info и в базе и на сервере
				var fileVerResult = refVersionsFilteredByName[0];

				if (fileVerResult == null) {
					continue;
				}
				
				// парсим версию на сервере и если не смогли обновлять не будем
				Int32 serverVersion;
				try
				{
					// A non-integer server version skips the file rather than failing the run.
					serverVersion = Int32.Parse(fileVerResult.version);
				}
				catch(Exception)
				{
					continue;
				}
				
				// если версии на сервере и в базе различаются
				if (serverVersion > referenceVersion.Version)
				{
					referencesForUpdate.Add(fileVerResult);
				}
			}
			
			return referencesForUpdate;
		}

		/// <summary>
		/// Endpoint suffixes for the steps, which derived managers can override. Each default
		/// matches the default of the corresponding step class.
		/// </summary>
		protected virtual string GetVersionSuffix()
		{
			return "desktopversion";
		}

		/// <summary>
		/// Selects schemas to download: any not stored yet, and any whose stored version is lower
		/// than the server's. Example: stored 3 against server 4 is selected, stored 4 against
		/// server 4 is not. A server version that is not an integer is logged and skipped.
		/// </summary>
		protected virtual IList<FileVersion> GetListXsdForUpdate(IList<FileVersion> xsdVersions)
		{
			IList<FileVersion> xsdForUpdate = new List<FileVersion>();

			IXsdSchemaManager manager = new XsdSchemaManager();
			foreach (var fileVersion in xsdVersions)
			{
				XsdSchema xsdSchema = manager.GetXsdSchemaByFileName(fileVersion.name);
				if (null == xsdSchema)
				{
					xsdForUpdate.Add(fileVersion);
					continue;
				}
				int serverVersion;
				if (!int.TryParse(fileVersion.version, out serverVersion))
				{
					log.Error("Не определить версию xsd-файла " + fileVersion.name);
					continue;
				}
				if (xsdSchema.Version < serverVersion)
				{
					xsdForUpdate.Add(fileVersion);
				}
			}

			return xsdForUpdate;
		}

		virtual protected string GetRestoreSuffix()
		{
			return "restore";
		}

		virtual protected string GetIcodSuffix()
		{
			return "icod";
		}

		virtual protected string GetChangesSuffix()
		{
			return "changes";
		}

		virtual protected string GetSaveSuffix()
		{
			return "save";
		}

		/// <summary>
		/// Handlers for the sim-project, restore and program-file steps. Each receives the response
		/// stream while it is still open, before the step closes the response.
		/// </summary>
		protected abstract void OnAfterSimProjectStepExecute(object sender, ContentEventArgs e);
		protected abstract void OnAfterRestoreStepExecute(object sender, ContentEventArgs e);
		protected abstract void OnAfterProgramFileStepExecute(object sender, ProgramUpdateFileRecieveEventArgs e);
		
		/// <summary>
		/// Applies the parsed changes list; called online from ChangesStepHandler and offline from
		/// DoModifyArm.
		/// </summary>
		protected abstract void MakeCertificateChanges(CertificateChanges changes);

		/// <summary>
		/// Produces the text that SaveStep posts as the certBody form field.
		/// </summary>
		protected abstract String GetCertBody(Arm arm);

		/// <summary>
		/// Receives the server's parsed reply to the save step, with the raw XML in xmlContent.
		/// </summary>
		protected abstract void MakeSyncPostedCertificate(SaveCertificate saveCertificate);

		/// <summary>
		/// Returns the updater type for a reference file, or null to skip it. The type needs a
		/// parameterless constructor and a public UpdateReference method.
		/// </summary>
		protected abstract Type GetReferenceUpdater(FileVersion fileVersion);

		/// <summary>
		/// Supplies the first component of the program file names built by GetProgramFilePath.
		/// </summary>
		protected abstract string GetArmTypeStr();
	}
}
