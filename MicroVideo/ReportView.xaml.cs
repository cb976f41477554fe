/*
 * Shows the signed-in user's generated proof reports in a list and lets the user download a
 * report's PDF, delete a report, or create a new one. All server work goes through
 * ThisGlobal.WcfClient inside an OperationContextScope with AddInUtility.AddMessageHeader, and SQL
 * text is passed through DESEncrypt.EncryptString before GetDataSet. Creation checks a yearly
 * quota, then CreateDoc gets a new report number, inserts its row, fills a Word template and saves
 * PDF and HTML copies into a per-session temp folder. btnCreate_Click then uploads both files into
 * that row, and deletes the row if any step fails. The fields reportID, tempDir, pdfFileName and
 * htmlFileName are set by btnCreate_Click and CreateDoc in that order and read by both.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using LanvorioHelperLibrary;
using System.ServiceModel;
using ZalneNix;
using Microsoft.Win32;
using Aspose.Words;
using System.Data;
using System.Linq;

namespace MicroVideo
{
    public partial class ReportView : Window
    {
        private App m_app = System.Windows.Application.Current as App;
        /// <summary>
        /// Fresh GUID for each create run; it names the temp subfolder, so files from different
        /// runs never share a folder.
        /// </summary>
        private string sessionGUID;
        /// <summary>
        /// The constructor points this at the shared Doc folder; btnCreate_Click narrows it to the
        /// session subfolder before CreateDoc, which writes the QR bitmap here, so that order must
        /// hold.
        /// </summary>
        private string tempDir;
        /// <summary>
        /// Written by CreateDoc and read back by btnCreate_Click for upload; both paths lie inside
        /// the session folder.
        /// </summary>
        private string pdfFileName;
        private string htmlFileName;
        /// <summary>
        /// Report number from the my_GetReport_No procedure; it is the key for the row insert, both
        /// uploads, the bookmarks and every cleanup DELETE.
        /// </summary>
        private string reportID;
        /// <summary>
        /// Fallback quota used only when Report_UserLimitCount has no row for the user; being
        /// static, it is shared by every window instance.
        /// </summary>
        private static int limitCount = 2;   // 能创建的佐证文档不能大于 2 个

        /// <summary>
        /// Backs the ListView; LoadReportResources replaces it with a new list, and
        /// GetListViewIndex searches it by ReportID.
        /// </summary>
        private List<ReportResource> m_ReportResourceList = new List<ReportResource>();
        /// <summary>
        /// Hides the progress UI, empties the shared temp folder, then fills the list. Any
        /// file-system error during the cleanup is swallowed, so the window still opens.
        /// </summary>
        public ReportView()
        {
            InitializeComponent();

            // 初始化进度条
            textMessage.Visibility = Visibility.Hidden;
            ProgressBar1.Visibility = Visibility.Hidden;

            try
            {
                // 创建临时目录
                tempDir = Path.Combine(Path.GetTempPath(), "Doc");
                if (!Directory.Exists(tempDir))
                {
                    Directory.CreateDirectory(tempDir);
                }

                // 清除临时目录各子目录
                String[] subDirs = Directory.GetDirectories(tempDir);
                // Only subfolders are removed, each recursively, which drops earlier session
                // folders with their PDF, HTML and bitmap; loose files directly in Doc stay.
                foreach (String subDir in subDirs)
                {
                    Directory.Delete(subDir, true);
                }
            }
            catch
            {

            }

            LoadReportResources();
        }

        /// <summary>
        /// The clicked button's Tag holds the ReportID; it names the default file and selects the
        /// row whose PdfFile column is read.
        /// </summary>
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            // The result is -1 when the click did not come from inside a ListViewItem, and then
            // nothing happens.
            int currRow = GetListViewIndex(sender, e);
            Button button = sender as Button;

            if (currRow > -1)
            {
                // 另存为的窗口
                SaveFileDialog saveFileDialogPDF = new SaveFileDialog();
                saveFileDialogPDF.Filter = "PDF文档（*.pdf）|*.pdf";
                saveFileDialogPDF.RestoreDirectory = true; //保存对话框是否记忆上次打开的目录

                // A new dialog's InitialDirectory is empty, so Path.Combine yields just the file
                // name: a Tag of ABC gives ABC.pdf.
                string defFilePath = Path.Combine(saveFileDialogPDF.InitialDirectory, string.Format("{0}.pdf", button.Tag));
                saveFileDialogPDF.FileName = defFilePath;

                //点了保存
                if (saveFileDialogPDF.ShowDialog() == true)
                {
                    try
                    {
                        String filePath = saveFileDialogPDF.FileName; //获得文件路径

                        // 从服务器读取 PDF 文件
                        byte[] bytes = null;
                        string e_Message = "";
                        using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                        {
                            AddInUtility.AddMessageHeader();
                            // Errors from the service come back in e_Message rather than as
                            // exceptions, so the message is checked before the bytes are used.
                            ThisGlobal.WcfClient.ReadBinaryFromDatabase(out bytes, out e_Message, "Report_Data", "ReportID", button.Tag, "PdfFile");
                        }

                        if (!string.IsNullOrEmpty(e_Message))
                        {
                            MessageBox.Show(e_Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        // 保存 PDF 文件
                        try
                        {
                            // FileMode.Create overwrites an existing file. The inner catch reports
                            // write failures, and the outer catch reports failures of the service
                            // call.
                            using (FileStream fs = new FileStream(filePath, FileMode.Create))
                            {
                                fs.Write(bytes, 0, bytes.Length);
                                fs.Close();
                            }
                        }

                        catch (Exception ex1)
                        {
                            MessageBox.Show(ex1.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    catch (Exception ex0)
                    {
                        MessageBox.Show(ex0.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, deletes the Report_Data row whose ReportID is the button's Tag,
        /// then reloads the list.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            DESEncrypt des = new DESEncrypt();
            int currRow = GetListViewIndex(sender, e);
            Button button = sender as Button;

            if (currRow > -1)
            {
                // The prompt warns that deletion cannot be undone and that the evidence will then
                // not be verifiable.
                if (MessageBox.Show("删除后将不可恢复，你的佐证材料将得不到核实，你真的想删除当前记录吗？", "问题", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    try
                    {
                        using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                        {
                            AddInUtility.AddMessageHeader();

                            // SQL 查询
                            string sqlStr = string.Format(
@"
DELETE FROM Report_Data
WHERE (ReportID = N'{0}')", Convert.ToString(button.Tag).Replace("'", "''"));

                            string e_Message = "";
                            // The DELETE goes through the same GetDataSet call used for queries.
                            // Only e_Message is checked, and doubled quotes keep a Tag such as O'B
                            // literal inside N'...'.
                            DataSet ds = ThisGlobal.WcfClient.GetDataSet(out e_Message, des.EncryptString(sqlStr));
                            if (!string.IsNullOrEmpty(e_Message))
                            {
                                MessageBox.Show(e_Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                            // Reloading rebuilds m_ReportResourceList, so list indexes stay in
                            // line with the rows shown.
                            LoadReportResources();
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// The button is disabled for the whole run, and each return and catch path turns it back
        /// on so a second create cannot overlap.
        /// </summary>
        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            DESEncrypt des = new DESEncrypt();

            btnCreate.IsEnabled = false;

            try
            {
                using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                {
                    AddInUtility.AddMessageHeader();

                    // SQL 查询
                    string sqlStr = string.Format(
@"
DECLARE @LimitCount INT
DECLARE @Gs INT

IF EXISTS(SELECT * FROM Report_UserLimitCount WHERE UserId = {0})
	SELECT @LimitCount = LimitCount FROM Report_UserLimitCount WHERE UserId = {0}
ELSE
	SET @LimitCount = {1}

SELECT @Gs = COUNT(*) FROM dbo.Report_Data WHERE CreateDate>=CONVERT(DATETIME,CAST(YEAR(GETDATE()) AS NVARCHAR(10))+'-1-1',102) AND CreateDate<CONVERT(DATETIME,CAST(YEAR(GETDATE())+1 AS NVARCHAR(10))+'-1-1',102) AND UserId = {0}

SELECT @LimitCount AS LimiCount, @Gs AS Gs, YEAR(GETDATE()) as [Year]", ThisGlobal.UserProFile.UserId, limitCount);

                    // The batch takes the user's own limit if one exists, counts this user's rows
                    // dated from January 1 of the current year up to January 1 of the next, and
                    // returns the limit, the count and the year.
                    string e_Message = "";
                    DataSet ds1 = ThisGlobal.WcfClient.GetDataSet(out e_Message, des.EncryptString(sqlStr));
                    if (!string.IsNullOrEmpty(e_Message))
                    {
                        MessageBox.Show(e_Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                        btnCreate.IsEnabled = true;
                        return;
                    }

                    // The column is spelled LimiCount in the query's alias, so the name here must
                    // match that alias.
                    int limitCount1 = Convert.ToInt32(ds1.Tables[0].Rows[0]["LimiCount"]);
                    int gs1 = Convert.ToInt32(ds1.Tables[0].Rows[0]["Gs"]);

                    // With a limit of 2, a user with 2 reports this year is refused; with 1
                    // report, the confirmation states 1 of 2 and the user must answer Yes.
                    if (gs1 >= limitCount1)
                    {
                        MessageBox.Show(string.Format("{1} 年最多可以创建 {0} 个文档！", limitCount1, ds1.Tables[0].Rows[0]["Year"]), "信息", MessageBoxButton.OK, MessageBoxImage.Information);
                        btnCreate.IsEnabled = true;
                        return;
                    }

                    if (MessageBox.Show(string.Format("注意：\n\r\n\r{1} 年最多可以创建 {0} 个文档，你已经创建了 {2} 个文档，现在你真的创建新的文档吗？请慎重考虑！", limitCount1, ds1.Tables[0].Rows[0]["Year"], gs1), "问题", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        btnCreate.IsEnabled = true;
                        return;
                    }
                }

                // The quota check is finished, so work on disk starts here with a new session id.
                sessionGUID = Guid.NewGuid().ToString();

                // 创建临时目录
                tempDir = Path.Combine(Path.GetTempPath(), "Doc");
                if (!Directory.Exists(tempDir))
                {
                    Directory.CreateDirectory(tempDir);
                }

                // From here on, tempDir is the session folder; the constructor of a later window
                // deletes it.
                tempDir = Path.Combine(tempDir, sessionGUID);
                if (!Directory.Exists(tempDir))
                {
                    Directory.CreateDirectory(tempDir);
                }

                // PDF 文件
                pdfFileName = Path.Combine(tempDir, "Report.pdf");

                // html 文件
                htmlFileName = Path.Combine(tempDir, "Report.html");

                // 进度条
                textMessage.Visibility = Visibility.Visible;
                ProgressBar1.Visibility = Visibility.Visible;

                // This handler runs on the UI thread, so the queued text and value cannot apply
                // until it yields to the dispatcher.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    textMessage.Text = string.Format("正在创建文档...");
                    ProgressBar1.Value = (10);
                }));

                // CreateDoc sets it once it has a new number, so a failure can remove that row.
                reportID = null;
                // CreateDoc shows its own error and returns false. A non-empty reportID means a
                // number was obtained and the insert may have run, so the row is removed; if the
                // insert never happened, the DELETE matches nothing.
                if (!CreateDoc())
                {
                    // 出错需要清楚已经写入的数据（CreateDoc 已经显示了出错信息）
                    if (!string.IsNullOrEmpty(reportID))
                    {
                        using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                        {
                            AddInUtility.AddMessageHeader();
                            string e_Message = "";
                            // The cleanup's e_Message is not checked, so the caller goes on to
                            // hide the progress UI either way.
                            ThisGlobal.WcfClient.GetDataSet(out e_Message, des.EncryptString(string.Format(
@"
DELETE FROM Report_Data
WHERE (ReportID = N'{0}')", reportID.Replace("'", "''"))));
                        }
                    }
                    textMessage.Visibility = Visibility.Hidden;
                    ProgressBar1.Visibility = Visibility.Hidden;
                    btnCreate.IsEnabled = true;
                    return;
                }
                else
                {
                    // Uploads run only after CreateDoc has written both files to disk.
                    using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                    {
                        AddInUtility.AddMessageHeader();

                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            textMessage.Text = string.Format("正在上传...");
                            ProgressBar1.Value = (50);
                        }));

                        #region 写到数据库(PDF)
                        string e_Message = "";
                        try
                        {
                            // A non-empty e_Message is turned into an exception so that one catch
                            // handles file read errors and service errors alike.
                            byte[] fileContent = File.ReadAllBytes(pdfFileName);
                            ThisGlobal.WcfClient.StoreBinaryToDatabase(out e_Message, "Report_Data", "ReportID", reportID, "PdfFile", fileContent);                           
                            if (!string.IsNullOrEmpty(e_Message))
                            {
                                throw new Exception(e_Message);
                            }
                        }
                        catch (Exception e_data1)
                        {
                            // 出错需要清楚已经写入的数据
                            string sqlStr = string.Format(
@"
DELETE FROM Report_Data
WHERE (ReportID = N'{0}')", reportID.Replace("'", "''"));
                            // On failure the whole row is deleted, so no report row stays without
                            // its PDF.
                            ThisGlobal.WcfClient.GetDataSet(out e_Message, des.EncryptString(sqlStr));

                            MessageBox.Show(e_data1.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                            textMessage.Visibility = Visibility.Hidden;
                            ProgressBar1.Visibility = Visibility.Hidden;
                            btnCreate.IsEnabled = true;
                            return;
                        }
                        #endregion

                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            textMessage.Text = string.Format("正在上传...");
                            ProgressBar1.Value = (80);
                        }));

                        #region 写到数据库(HTML)
                        try
                        {
                            // The HTML upload fills HtmlFile in the same row, and a failure here
                            // deletes the row even though its PDF is already stored, so no
                            // half-filled report remains.
                            byte[] fileContent = File.ReadAllBytes(htmlFileName);
                            ThisGlobal.WcfClient.StoreBinaryToDatabase(out e_Message, "Report_Data", "ReportID", reportID, "HtmlFile", fileContent);
                            if (!string.IsNullOrEmpty(e_Message))
                            {
                                throw new Exception(e_Message);
                            }
                        }
                        catch (Exception e_data2)
                        {
                            // 出错需要清楚已经写入的数据
                            string sqlStr = string.Format(
@"
DELETE FROM Report_Data
WHERE (ReportID = N'{0}')", reportID.Replace("'", "''"));
                            ThisGlobal.WcfClient.GetDataSet(out e_Message, des.EncryptString(sqlStr));

                            MessageBox.Show(e_data2.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                            textMessage.Visibility = Visibility.Hidden;
                            ProgressBar1.Visibility = Visibility.Hidden;
                            btnCreate.IsEnabled = true;
                            return;
                        }
                        #endregion

                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            textMessage.Text = string.Format("正在上传...");
                            ProgressBar1.Value = (100);
                        }));
                    }
                }

                // 重新加载文档
                LoadReportResources();
                // The list is reloaded before the success message, so the new report is already
                // shown when the user reads it.
                textMessage.Visibility = Visibility.Hidden;
                ProgressBar1.Visibility = Visibility.Hidden;
                MessageBox.Show("新的佐证文档已经创建完成，你可以下载打印了！", "信息", MessageBoxButton.OK, MessageBoxImage.Information);
                btnCreate.IsEnabled = true;

            }
            catch (Exception ex0)
            {
                // Any exception not handled earlier, for example from the quota query or folder
                // creation, ends here and re-enables the button.
                btnCreate.IsEnabled = true;
                MessageBox.Show(ex0.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // 创建文档
        private bool CreateDoc()
        {

            // 加载 Aspose 许可证
            Aspose.Words.License license = new Aspose.Words.License();
            // The license is applied before the template is loaded into a Document.
            license.SetLicense("Aspose.Total.lic");

            DESEncrypt des = new DESEncrypt();
            // Stays false on every early return and on any exception; it is set to true only after
            // both files are saved.
            bool exit_flag = false;

            try
            {
                using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                {
                    AddInUtility.AddMessageHeader();

                    // 数据
                    Stream templateStream = System.Windows.Application.GetResourceStream(new Uri("/Doc/twk证明模板.docx", System.UriKind.Relative)).Stream;
                    // The template is an embedded application resource; its stream is closed once
                    // the Document has loaded it.
                    Document doc = new Document(templateStream);
                    templateStream.Close();
                    // Both handlers of this callback are empty, so it changes nothing about how
                    // merge values are inserted.
                    doc.MailMerge.FieldMergingCallback = new HandleMergeFieldInsertDocument();

                    #region 1. 生成佐证文档编号
                    string e_Message = "";
                    // The procedure returns the new report number in the first cell of the first
                    // table.
                    DataSet ds = ThisGlobal.WcfClient.GetDataSet(out e_Message, des.EncryptString("exec my_GetReport_No"));

                    if (!string.IsNullOrEmpty(e_Message))
                    {
                        MessageBox.Show(e_Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                        return exit_flag;
                    }

                    // reportID is set before the insert, so from this point a failure makes
                    // btnCreate_Click delete the row.
                    reportID = ds.Tables[0].Rows[0][0].ToString();

                    // 将记录保存到数据库
                    string sqlStr1 = string.Format(
@"
INSERT INTO Report_Data
    (ReportID, UserId)
VALUES (N'{0}', {1})", reportID.Replace("'", "''"), ThisGlobal.UserProFile.UserId);

                    e_Message = "";
                    // Only ReportID and UserId are inserted; the later cast of CreateDate to
                    // DateTime relies on the database filling that column.
                    ThisGlobal.WcfClient.GetDataSet(out e_Message, des.EncryptString(sqlStr1));
                    if (!string.IsNullOrEmpty(e_Message))
                    {
                        MessageBox.Show(e_Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                        return exit_flag;
                    }

                    #endregion

                    #region 2. 从数据库获取数据
                    // SQL 查询
                    string sqlStr = string.Format(
@"
SELECT ResourceId, HeadTitle, CONVERT(NVARCHAR(20),CreateDate,102) AS CreateDate , SchoolParagraphName + N'-' + CourseName as CourseName, AppraisalResult
FROM view_Course_Resource
WHERE (UserId = {0}) and (AudiResult = 1)
ORDER BY ResourceId

select * from Report_Data where ReportID = N'{1}'

SELECT SchoolId, SchoolKey, SchoolName, CountyKey
FROM School
WHERE (SchoolKey = N'{2}')
", ThisGlobal.UserProFile.UserId, reportID.Replace("'", "''"), ThisGlobal.UserProFile.SchoolKey.Replace("'", "''"));

                    e_Message = "";
                    // Three result sets come back: Tables[0] holds the user's approved resources
                    // (AudiResult = 1) sorted by ResourceId, Tables[1] the report row just
                    // inserted, and Tables[2] the user's school.
                    ds = ThisGlobal.WcfClient.GetDataSet(out e_Message, des.EncryptString(sqlStr));
                    if (!string.IsNullOrEmpty(e_Message))
                    {
                        MessageBox.Show(e_Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                        return exit_flag;
                    }

                    // The table is renamed so ExecuteWithRegions matches it to the template's
                    // region of the same name.
                    ds.Tables[0].TableName = "Resource";
                    // With no approved resources, one blank row is added, so the region is merged
                    // with a single empty row instead of none.
                    if ((ds.Tables[0] != null) && (ds.Tables[0].Rows.Count == 0))
                    {
                        ds.Tables[0].Rows.Add(ds.Tables[0].NewRow());
                    }

                    #endregion

                    #region 3. 写到文档中
                    // Regions 合并
                    doc.MailMerge.ExecuteWithRegions(ds);
                    // Each bookmark is filled only if the template has it; setting Text replaces
                    // the bookmark's content.
                    if (doc.Range.Bookmarks["Name"] != null)
                    {
                        doc.Range.Bookmarks["Name"].Text = ThisGlobal.UserProFile.Name;
                    }

                    if (doc.Range.Bookmarks["CreateDate"] != null)
                    {
                        // The pattern prints the year, month and day with Chinese unit characters
                        // and no leading zeros.
                        doc.Range.Bookmarks["CreateDate"].Text = ((DateTime)ds.Tables[1].Rows[0]["CreateDate"]).ToString("yyyy年M月d日");
                    }

                    if (doc.Range.Bookmarks["IdentityCard"] != null)
                    {
                        doc.Range.Bookmarks["IdentityCard"].Text = ThisGlobal.UserProFile.IdentityCard;
                    }

                    if (doc.Range.Bookmarks["SchoolName"] != null)
                    {
                        // If no School row matches the user's SchoolKey, Rows[0] throws; the catch
                        // below reports it and CreateDoc returns false.
                        doc.Range.Bookmarks["SchoolName"].Text = ds.Tables[2].Rows[0]["SchoolName"].ToString();
                    }

                    if (doc.Range.Bookmarks["ReportID"] != null)
                    {
                        doc.Range.Bookmarks["ReportID"].Text = reportID;
                    }

                    if (doc.Range.Bookmarks["AcceptName"] != null)
                    {
                        doc.Range.Bookmarks["AcceptName"].Text = ThisGlobal.UserProFile.Name;
                    }

                    if (doc.Range.Bookmarks["HeadName"] != null)
                    {
                        doc.Range.Bookmarks["HeadName"].Text = ThisGlobal.UserProFile.Name;
                    }

                    if (doc.Range.Bookmarks["HeadIdentityCard"] != null)
                    {
                        doc.Range.Bookmarks["HeadIdentityCard"].Text = ThisGlobal.UserProFile.IdentityCard;
                    }

                    if (doc.Range.Bookmarks["HeadReportID"] != null)
                    {
                        doc.Range.Bookmarks["HeadReportID"].Text = reportID;
                    }

                    // 生成二维码
                    if (doc.Range.Bookmarks["Url2D"] != null)
                    {
                        // The bookmark text is cleared first, and the QR image is then inserted at
                        // the bookmark.
                        doc.Range.Bookmarks["Url2D"].Text = "";

                        LoginInfoSettings m_login_Info = new LoginInfoSettings();
                        m_login_Info.Read();

                        string filePath = Path.Combine(tempDir, string.Format("{0}.bmp", reportID));
                        // The QR content is an http URL made of the configured Domain and the path
                        // Home/Prove followed by the report number.
                        string codeText = string.Format("http://{0}/Home/Prove/{1}", m_login_Info.Domain, reportID);

                        // Square QR code with error level Q and no caption under the symbol, saved
                        // as a BMP named after the report number in the session folder.
                        Aspose.BarCode.BarCodeBuilder builder = new Aspose.BarCode.BarCodeBuilder();
                        builder.AspectRatio = 1.0f;
                        builder.SymbologyType = Aspose.BarCode.Symbology.QR;
                        builder.QRErrorLevel = Aspose.BarCode.QRErrorLevel.LevelQ;
                        builder.CodeText = codeText;
                        builder.CodeLocation = Aspose.BarCode.CodeLocation.None;
                        builder.Save(filePath, System.Drawing.Imaging.ImageFormat.Bmp);

                        Aspose.Words.DocumentBuilder builderDoc = new Aspose.Words.DocumentBuilder(doc);
                        builderDoc.MoveToBookmark("Url2D");
                        // The image is read back from the bitmap just saved.
                        builderDoc.InsertImage(filePath);
                    }

                    // 保存文档
                    doc.Save(pdfFileName, Aspose.Words.SaveFormat.Pdf);

                    // 保存HTML
                    Aspose.Words.Saving.HtmlSaveOptions htmlSaveOptions = new Aspose.Words.Saving.HtmlSaveOptions();
                    // The HTML leaves out headers and footers, uses inline CSS and embeds images
                    // as Base64, so the single file holds the QR image and can be stored in one
                    // column.
                    htmlSaveOptions.ExportHeadersFootersMode = Aspose.Words.Saving.ExportHeadersFootersMode.None;
                    htmlSaveOptions.CssStyleSheetType = Aspose.Words.Saving.CssStyleSheetType.Inline;
                    htmlSaveOptions.ExportImagesAsBase64 = true;
                    doc.Save(htmlFileName, htmlSaveOptions);

                    // 返回
                    exit_flag = true;
                    #endregion
                }

            }

            catch (Exception ex0)
            {
                // Failures after reportID was set still return false, which lets the caller delete
                // the inserted row.
                MessageBox.Show(ex0.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return exit_flag;
        }

        /// <summary>
        /// ItemsSource is cleared first, so if the query fails the list stays empty rather than
        /// showing stale rows.
        /// </summary>
        private void LoadReportResources()
        {
            DESEncrypt des = new DESEncrypt();
            MyListView.ItemsSource = null;

            try
            {
                using (new OperationContextScope(ThisGlobal.WcfClient.InnerChannel))
                {
                    AddInUtility.AddMessageHeader();

                    // 课程资源
                    m_ReportResourceList = new List<ReportResource>();

                    // SQL 查询
                    string sqlStr =
string.Format(
@"
SELECT ReportID, CreateDate
FROM Report_Data
WHERE (UserId = {0})", ThisGlobal.UserProFile.UserId);


                    string e_Message = "";
                    DataSet ds = ThisGlobal.WcfClient.GetDataSet(out e_Message, des.EncryptString(sqlStr));
                    if (!string.IsNullOrEmpty(e_Message))
                    {
                        MessageBox.Show(e_Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // 课程资源
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        // CreateDate is cast directly, so a NULL value throws; the catch then
                        // reports it and the list stays empty.
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {
                            m_ReportResourceList.Add(new ReportResource
                             {
                                 ReportID = row["ReportID"].ToString(),
                                 CreateDate = (DateTime)row["CreateDate"]
                             });
                        }
                    }

                    MyListView.ItemsSource = m_ReportResourceList;
                }
            }
            catch (Exception ex0)
            {
                MessageBox.Show(ex0.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Walks up the visual tree from the element that raised the event to the nearest
        /// ListViewItem, then returns the position in m_ReportResourceList of the first entry with
        /// the same ReportID, or -1 if none is found.
        /// </summary>
        private int GetListViewIndex(object sender, RoutedEventArgs e)
        {
            int vRet = -1;

            DependencyObject oDependencyObject = e.OriginalSource as DependencyObject;  // button
            if (oDependencyObject == null)
            {
                return vRet;
            }

            do
            {
                oDependencyObject = VisualTreeHelper.GetParent(oDependencyObject);
                if (oDependencyObject == null)
                {
                    break;
                }

                // The type must match exactly, so a subclass of ListViewItem would not stop the
                // walk.
                if (oDependencyObject.GetType() == typeof(ListViewItem))
                {
                    ReportResource resource = (oDependencyObject as ListViewItem).DataContext as ReportResource;
                    for (int k = 0; k < m_ReportResourceList.Count; k++)
                    {
                        if (resource.ReportID == m_ReportResourceList[k].ReportID)
                        {
                            // If ReportIDs repeat, the first match wins.
                            vRet = k;
                            break;
                        }
                    }
                    break;
                }

            } while (oDependencyObject != null);

            return vRet;

        }

    }

    /// <summary>
    /// Mail-merge callback attached in CreateDoc; both of its handlers do nothing.
    /// </summary>
    internal class HandleMergeFieldInsertDocument : Aspose.Words.MailMerging.IFieldMergingCallback
    {
        // This is called for every mail merge field found in the document, 
        // for both mail merge fields that are inside MERGEFIELD fields,
        // and for mail merge fields specified with the "<<FieldName>>" syntax.
        public void FieldMerging(Aspose.Words.MailMerging.FieldMergingArgs args)
        {
        }

        /// <summary>
        /// Image merge fields get no image data from this handler.
        /// </summary>
        public void ImageFieldMerging(Aspose.Words.MailMerging.ImageFieldMergingArgs args)
        {
        }
    }

    // 报表资源
    internal class ReportResource
    {
        /// <summary>
        /// Shown in each list row; GetListViewIndex compares entries by this value.
        /// </summary>
        public string ReportID { get; set; }
        /// <summary>
        /// Filled by a direct cast of the database value in LoadReportResources.
        /// </summary>
        public DateTime CreateDate { get; set; }
    }
}
