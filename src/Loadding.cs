/*
 * Drives one signing run in a small progress dialog that cannot be closed by the user. It reads
 * the signing device's certificate, fetches the release's invoices, downloads their XML, signs it,
 * zips the signed XML and uploads it in pieces, then marks the invoices signed on the server. If
 * the company asks for it, it also downloads the signed PDFs, merges them and shows the result in
 * Explorer. The certificate is kept in the static SignFile.pk and read by later steps, so
 * Initialize must run before any signing. Every run, and every failed initialization, ends by
 * exiting the process.
 */
using Newtonsoft.Json;
using SignInvoice.Business;
using SignInvoice.Common;
using SignInvoice.Extensions;
using SignInvoice.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Diagnostics;

namespace SignInvoice
{
	public partial class Loadding : Form
	{				
		private const string tempFile = "Temp";
		/// <summary>
		/// Window class style that disables the close button; it is combined into CreateParams
		/// below.
		/// </summary>
		private const int CP_NOCLOSE_BUTTON = 0x200;
		/// <summary>
		/// Result codes from SignInvoices, read by ShowMessageByStatusSignFile.
		/// </summary>
		private const int NotFoundInvoice = 1;
		private const int SignInvoiceSuccefull = 2;
		private const int SignInvoiceError = 3;
		private SignFile signFile;
		/// <summary>
		/// Per-user application data folder; downloads, the zip and temporary split files all go
		/// below it.
		/// </summary>
		private string currentForlder = string.Empty;
		private string SubjectCompany = string.Empty;
		private string sslOfToken = string.Empty;
		
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams myCp = base.CreateParams;
				myCp.ClassStyle = myCp.ClassStyle | CP_NOCLOSE_BUTTON;
				return myCp;
			}
		}			

		public Loadding()
		{
			this.Initialize();
		} 

		/// <summary>
		/// Any exception here is logged, shown as a message and ends the process, so the dialog
		/// never opens half-initialized.
		/// </summary>
		private void Initialize()
		{
			try
			{
				this.currentForlder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NewInvoiceSignInvoice");
				this.InitializeComponent();
				// The timer only animates the bar; see timerShowProcess_Tick.
				timerShowProcess.Interval = 100;
				timerShowProcess.Start();

				this.signFile = new SignFile();

				// Must run before the next line, because it fills SignFile.pk or exits.
				this.ValidSerialNumber();
				this.SubjectCompany = SignFile.pk.Subject;
				this.sslOfToken = this.signFile.GetSSL();
				
			}
			catch(Exception ex)
			{
				Logger.Default.Error(ex);
				MessageBox.Show("Lỗi trong quá trình khởi tạo hệ thống, vui lòng liên hệ với nhà cung cấp dịch vụ");
				Environment.Exit(0);
			}
		}

		/// <summary>
		/// Chains to the parameterless constructor, so the device checks run before any invoice is
		/// fetched.
		/// </summary>
		public Loadding(ReleaseInfo releaseInfo): this()
		{	
			try
			{
				List<InvoicesRelease> listInvoiceRelease = this.GetInvoiceSign(releaseInfo);
					
				// Not awaited: the constructor returns at ProcessInvoices' first pending await,
				// and later errors are caught inside ProcessInvoices.
				ProcessInvoices(releaseInfo.Token, releaseInfo.ReleaseId, listInvoiceRelease);
			}
			catch (RestException rex)
			{																
				MessageBoxUtil.Show("Lỗi trong quá trình kết nối với hệ thống máy chủ, vui lòng liên hệ với nhà cung cấp dịch vụ");
				Logger.Default.Error(rex);
				Application.Exit();
			}
			catch (Exception ex)
			{
				MessageBoxUtil.Show("Lỗi trong quá trình khởi tạo hệ thống, vui lòng liên hệ với nhà cung cấp dịch vụ");
				Logger.Default.Error(ex);
				Application.Exit();
			}
		}

		private List<InvoicesRelease> GetInvoiceSign(ReleaseInfo releaseInfo)
		{				
			List<InvoicesRelease> listInvoiceRelease = new List<InvoicesRelease>();

			if (releaseInfo.IsClientSign)
			{
				listInvoiceRelease = this.GetInvoiceOfClient(releaseInfo.Token, releaseInfo.ReleaseId);
			}
			else
			{
				listInvoiceRelease = this.GetInvoicesOfVendor(releaseInfo.Token, releaseInfo.ReleaseId);
			}
			
			return listInvoiceRelease;
		}

		/// <summary>
		/// Both catch blocks fall through to Environment.Exit, so the process ends whether signing
		/// succeeds, fails or throws.
		/// </summary>
		private async void ProcessInvoices(string token, int releaseId, List<InvoicesRelease> listInvoiceRelease)
		{		
			try
			{
		        // Same folder that SignInvoices builds, so the downloaded PDFs sit beside the
		        // signed XML.
		        string folderContainInvoices = Path.Combine(currentForlder,
					"Release",
					releaseId.ToString());

				int statusSign = await this.SignInvoices(token, releaseId, listInvoiceRelease);
					
				if (GlobalData.Instance.currentUser.Company.OpenFileWhenSign && statusSign == SignInvoiceSuccefull)
				{
					List<string> resultSignFile = await this.DownloadFileInvoiceSign(listInvoiceRelease, token, folderContainInvoices);
										
			        string folderContantFile = this.CreateFolderContantFileSign(folderContainInvoices, releaseId);
					string outFile = Path.Combine(folderContantFile, $"{releaseId}.pdf");
					await OpenFileWhenSignSuccessfull(resultSignFile, outFile);
				}
						
			    this.ShowMessageByStatusSignFile(statusSign, listInvoiceRelease.Count);
			}
			catch (RestException rex)
			{
				MessageBoxUtil.Show("Lỗi trong quá trình kết nối với hệ thống máy chủ, vui lòng liên hệ với nhà cung cấp dịch vụ");
				Logger.Default.Error(rex);
			}
			catch (Exception ex)
			{
				MessageBoxUtil.Show("Lỗi trong quá trình khởi tạo hệ thống, vui lòng liên hệ với nhà cung cấp dịch vụ");
				Logger.Default.Error(ex);
			}

			Environment.Exit(0);
		}

		/// <summary>
		/// Returns NotFoundInvoice for an empty list. It returns SignInvoiceError if signing
		/// reports "N", if the upload throws, or if the status update returns anything but NoError.
		/// restResultCode starts as UnknownError, so a failed upload falls through to the error
		/// result.
		/// </summary>
		private async Task<int> SignInvoices(string token, int releaseId, List<InvoicesRelease> listInvoiceRelease)
		{
        	RestResultCode restResultCode = RestResultCode.UnknownError;
				
			string folderContainInvoices = Path.Combine(this.currentForlder,
			"Release",
			releaseId.ToString());

			int countInvoiceSign = listInvoiceRelease.Count;
			
			if (countInvoiceSign == 0)
			{
				return NotFoundInvoice;
			}
						
			string inforeCompany = SignFile.GetInforeCompany(this.SubjectCompany);
			
            var resultXml = await this.DownloadXMLFile(listInvoiceRelease, token,folderContainInvoices);

			Dictionary<string, string> resultSign = await this.signFile.ExecSignToXml(folderContainInvoices, resultXml, inforeCompany);

			if (resultSign["signSuccessfully"].Equals("N"))
			{
				return SignInvoiceError;					
			}

			// Only the XML subfolder is zipped; its path is what gets uploaded and deleted.
			string fullPathFileZip = await FileZip.ZipFileInvoice(Path.Combine(folderContainInvoices,"XML"));
			
			bool uploadSuccessful = await this.UploadInvoiceSign(fullPathFileZip, token, releaseId,GlobalData.Instance.releaseInfo.IsClientSign);
			
			if (uploadSuccessful)
			{					
				restResultCode = await UpdateStatusReleaseInvoice(token, releaseId, listInvoiceRelease);
			}

			if (restResultCode == RestResultCode.NoError)
			{
				return SignInvoiceSuccefull;
			}
			else
			{
				return SignInvoiceError;
			}					
		}
		
		/// <summary>
		/// The release id is passed in as invoiceId. An invoice already marked ClientSign gives an
		/// empty list, which SignInvoices reports as NotFoundInvoice.
		/// </summary>
		private List<InvoicesRelease> GetInvoiceOfClient(string token, int invoiceId)
		{	
			InvoiceClientSign invoiceClientSign = InvoiceProcess.GetInvoicesOfClient(token, invoiceId);

			if (invoiceClientSign.ClientSign)
			{
				return new List<InvoicesRelease>();
			}
						
			return new List<InvoicesRelease> { new InvoicesRelease(invoiceClientSign) };
		}

		private List<InvoicesRelease> GetInvoicesOfVendor(string token, int releaseId)
		{
			return InvoiceProcess.GetInvoicesRelease(token, releaseId);
		}

		/// <summary>
		/// Called every 100 ms. With the designer's default range of 0 to 100, the bar fills in
		/// about 10 seconds and then restarts from 0.
		/// </summary>
		private void timerShowProcess_Tick(object sender, EventArgs e)
		{
			progressBar1.Increment(1);
			if (progressBar1.Value == progressBar1.Maximum)
			{
				progressBar1.Value = progressBar1.Minimum;
			}		
		}
		
		/// <summary>
		/// Exits if no certificate is found. If the company has no registered serial number, the
		/// device's serial is registered and the key store reloaded. Otherwise a serial that
		/// differs from the registered one exits, unless the company's CheckToken flag is set.
		/// </summary>
		private void ValidSerialNumber()
		{
			SignFile.pk = this.signFile.GetSerialNumber();

			if (SignFile.pk == null)
			{
				MessageBoxUtil.Show("Không tìm thấy thiết bị chữ ký số, vui lòng kiểm tra thiết bị");
				Environment.Exit(0);
			}
						
			if (GlobalData.Instance.keyStore == null || GlobalData.Instance.keyStore.SerialNumber.IsNullOrEmpty())
			{
				this.CreateSerialNumberCompanyUser();
				GlobalData.Instance.keyStore = Account.GetKeyStores();										
			}
			else if (!GlobalData.Instance.currentUser.Company.CheckToken && !GlobalData.Instance.keyStore.SerialNumber.IsNullOrEmpty() && !SignFile.pk.SerialNumber.IsEquals(GlobalData.Instance.keyStore.SerialNumber))
			{
				MessageBoxUtil.Show("Chữ ký số không hợp lệ với chứ số đã đăng ký với hệ thống vui lòng kiểm tra lại");
				Environment.Exit(0);
			}			
		}

		private void CreateSerialNumberCompanyUser()
		{
			Account.UpdateKeyStore(new KeyStoreOfCompany
			{
				CompanyId = GlobalData.Instance.currentUser.Company.Id.Value,
				SerialNumber = SignFile.pk.SerialNumber,
				Type = "SerialNumber", 
				Sha = true
			});
		}
			
		private async Task<RestResultCode> UpdateStatusReleaseInvoice(string token, int releaseId, List<InvoicesRelease> invoiceRelease)
		{
			// InvoicesRelease refers to the caller's list, so the changes below also change the
			// objects ProcessInvoices later downloads and counts.
			var statusReleaseInvoice = new StatusReleaseInvoice
			{			
				SSL = this.sslOfToken,
				TokenCompany = SignFile.GetInforeCompany(this.SubjectCompany),
				IsClientSign = GlobalData.Instance.releaseInfo.IsClientSign,
				InvoicesRelease = invoiceRelease
			};

			statusReleaseInvoice.InvoicesRelease.ForEach(p => {
				p.VerificationCode = GetVerificationCode(p.InvoiceId);
				p.DateRelease = GlobalData.Instance.currentUser.Company.CurrentDate.Value;
				p.Printed = false;
				p.Signed = true;
			});

			return await InvoiceProcess.UpdataStatusInvoicesRelease(token, releaseId, statusReleaseInvoice);
		}
				
		/// <summary>
		/// Runs on the thread pool; the ContinueWith gives true once the merge and Explorer launch
		/// have finished.
		/// </summary>
		private static async Task<bool> OpenFileWhenSignSuccessfull(List<string> resultSignFile, string outFile) 
		{
			return await Task.Factory.StartNew(()=>{
                MergeFile(resultSignFile,outFile);
				Process.Start("explorer.exe", string.Format("/select, {0}", outFile));
			})
			.ContinueWith(x => true);
		}
		
		/// <summary>
		/// Four random bytes are read as an Int32 and printed as upper-case hex with no leading
		/// zeros. For example, little-endian bytes 0F 00 00 00 give 15, which prints as "F"; a
		/// negative value prints all 8 digits.
		/// </summary>
		private static string GetVerificationCode(int invoiceId)
		{
			var randomBytes = new byte[4];
			using (var rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(randomBytes);
			}
			return BitConverter.ToInt32(randomBytes, 0).ToString("x").ToUpper();
		}

		/// <summary>
		/// FileMode.Create overwrites an existing output. Pages are appended in list order, and
		/// each source PDF is deleted once its pages are copied.
		/// </summary>
		private static string MergeFile(List<string> resultSignFile, string outFile)
		{
			using (FileStream stream = new FileStream(outFile, FileMode.Create))
			{
				using (Document doc = new Document())
				{
					using (PdfCopy pdf = new PdfCopy(doc,stream))
					{
						doc.Open();
                        PdfReader reader = null;
						PdfImportedPage page = null;

						foreach(string pdfFile in resultSignFile)
						{
							reader = new PdfReader(pdfFile);
                            for (int i = 0; i < reader.NumberOfPages;i++)
							{
								// PdfReader page numbers start at 1, hence i + 1.
								page = pdf.GetImportedPage(reader, i + 1);
                        		pdf.AddPage(page);
							}
							pdf.FreeReader(reader);
							reader.Close();
							File.Delete(pdfFile);

						}
					}

				}
			}											
		    return outFile;
		}
		
		private async Task<bool> DeleteFileInvoice(List<InvoicesRelease> resultRelease)
		{
			return await Task.Factory.StartNew(()=> {
				resultRelease.ForEach(p=> {
					if (File.Exists(p.FullPathFileInvoiceSign)) 
					{
						File.Delete(p.FullPathFileInvoiceSign);
					}

					if (File.Exists(p.FileSign))
					{
						File.Delete(p.FileSign);
					}
				});					
			})
			.ContinueWith(x => true);
		}

		/// <summary>
		/// Downloads run one after another, so the returned paths keep the invoice order, which is
		/// also the page order of the merged PDF.
		/// </summary>
		private async Task<List<string>> DownloadFileInvoiceSign(List<InvoicesRelease> invoicesRelease, string token,string fullPathFile)
		{
			var listFile = new List<string>();
			
			DateTime dateCurrentOfCompany = GlobalData.Instance.currentUser.Company.CurrentDate.Value;
			bool verificationTax = GlobalData.Instance.currentUser.Company.VerificationTax;

			foreach(InvoicesRelease invoice in invoicesRelease)
			{
				string fileResult = await InvoiceProcess.DownloadFileInvoices(token, invoice.InvoiceId, invoice.InvoiceNo, fullPathFile);
				listFile.Add(fileResult);
			}
			
			return listFile;
		}

		private async Task<Dictionary<string, string>> DownloadXMLFile(List<InvoicesRelease> invoicesRelease, string token, string fullPathFile)
		{
			Dictionary<string, string> listInvoiceXml = new Dictionary<string, string>();
			
			DateTime dateCurrentOfCompany = GlobalData.Instance.currentUser.Company.CurrentDate.Value;
			bool verificationTax = GlobalData.Instance.currentUser.Company.VerificationTax;

			foreach(InvoicesRelease invoice in invoicesRelease)
			{
				// The key is built from the invoice id and number, so a pair that repeats in the
				// list is downloaded only once.
				string fileName = $"{invoice.InvoiceId}_{invoice.InvoiceNo}_sign.xml";
				
				if (listInvoiceXml.ContainsKey(fileName))
				{
					continue;
				}
				string fileResult = await InvoiceProcess.DownLoadXMLFile(token, invoice.InvoiceId, invoice.InvoiceNo, fullPathFile);
				listInvoiceXml.Add(fileName, fileResult);
			}
						
			return listInvoiceXml;
		}

		private string CreateFolderContantFileSign(string folderContainInvoices, int releaseId)
		{
			// Goes up one level from .../Release/{id} and back down, so release 42 gives
			// .../Release/42/Sign.
			string folderContantFile = Path.GetDirectoryName(folderContainInvoices);

			string folderContantFileSign = Path.Combine(folderContantFile, releaseId.ToString(),"Sign");

			// Any earlier Sign folder is removed recursively, so only this run's merged PDF
			// remains.
			if (Directory.Exists(folderContantFileSign))
			{
				Directory.Delete(folderContantFileSign,true);
			}

			Directory.CreateDirectory(folderContantFileSign);
			
			return folderContantFileSign;
		}
		
		
		private void ShowMessageByStatusSignFile(int statusSign, int numberInvoiceSign)
		{			
			switch (statusSign)
			{
				case NotFoundInvoice:
					MessageBoxUtil.Show("Không có dữ liệu phát hành hóa đơn");
					break;
				case SignInvoiceSuccefull:									
					MessageBoxUtil.Show($"Đã xác thực thành công {numberInvoiceSign} hóa đơn");
					break;
				// Covers SignInvoiceError and any other value.
				default:
					MessageBoxUtil.Show("Đã có lỗi trong quá trình xác thực hóa đơn, vui lòng kiểm tra lại token hoặc liên hệ với quản trị");
					break;
			}
		}

		private async Task<bool> UploadInvoiceSign(string fullPathFileSource, string token, int ReleaseId, bool isClientSign)
		{	
			return await Task.Factory.StartNew(()=> {
				var fileUnits = this.SplitFile(fullPathFileSource);
				InvoiceProcess.UploadInvoiceSigned(token, ReleaseId, fileUnits, isClientSign);							
				File.Delete(fullPathFileSource);
			})
			.ContinueWith(x => !x.IsFaulted);
		}

		private FileUnits SplitFile(string fullPathFileSource)
		{
			var fileUnits = new FileUnits();
			fileUnits.FileName = fullPathFileSource;
			fileUnits.TempFolder = Path.Combine(this.currentForlder, tempFile);

            if (!Directory.Exists(fileUnits.TempFolder)) 
			{ 
                Directory.CreateDirectory(fileUnits.TempFolder);
            }

			// Units are capped at 1 MB each; FileUnits.SplitFile writes them into TempFolder.
			fileUnits.MaxFileSizeMB = 1;
			
			fileUnits.SplitFile();

			return fileUnits;
		}
	}
}
