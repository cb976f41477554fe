/*
 * Gives the program a typed client for the portal WCF service. Every method hands its arguments
 * unchanged to base.Channel, the proxy that ClientBase builds from the binding and address given
 * to the constructor. Each operation appears three times: once as a blocking call, and once as a
 * Begin/End pair in the asynchronous programming model. In that pair, Begin returns an
 * IAsyncResult at once, and the matching End, called with that same result, yields the return
 * value and any out parameters.
 */
namespace ZalneNix.ServiceReferenceMv
{
    /// <summary>
    /// 门户 WCF 服务的客户端：每个操作都转给通道
    /// </summary>
    public partial class MyWcfClient : System.ServiceModel.ClientBase<IMyWcf>, IMyWcf
    {
        /// <summary>
        /// The binding and address passed here decide where and how every later call goes. This
        /// constructor reads no endpoint from configuration.
        /// </summary>
        public MyWcfClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public ZalneNix.ServiceReferenceMv.UserProfile GetUser(string username, string password)
        {
            // A service fault or communication failure surfaces as an exception thrown from this
            // call, as with every blocking method in the class.
            return base.Channel.GetUser(username, password);
        }

        public System.IAsyncResult BeginGetUser(string username, string password, System.AsyncCallback callback, object asyncState)
        {
            // callback runs when the reply arrives, usually on a worker thread, and asyncState
            // comes back as result.AsyncState. The caller must still call EndGetUser to obtain the
            // profile.
            return base.Channel.BeginGetUser(username, password, callback, asyncState);
        }

        public ZalneNix.ServiceReferenceMv.UserProfile EndGetUser(System.IAsyncResult result)
        {
            // Pass the IAsyncResult returned by BeginGetUser. An error from the service call is
            // thrown here rather than from Begin.
            return base.Channel.EndGetUser(result);
        }

        public View_Course_Resource[] GetResourceForUserNoAudi(int userId)
        {
            // GetResourceForUserNoAudi and GetResourceForUser take the same userId and return the
            // same View_Course_Resource array type. Only the operation invoked on the service
            // differs.
            return base.Channel.GetResourceForUserNoAudi(userId);
        }

        public System.IAsyncResult BeginGetResourceForUserNoAudi(int userId, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetResourceForUserNoAudi(userId, callback, asyncState);
        }

        public View_Course_Resource[] EndGetResourceForUserNoAudi(System.IAsyncResult result)
        {
            return base.Channel.EndGetResourceForUserNoAudi(result);
        }

        public View_Course_Resource[] GetResourceForUser(int userId)
        {
            return base.Channel.GetResourceForUser(userId);
        }

        public System.IAsyncResult BeginGetResourceForUser(int userId, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetResourceForUser(userId, callback, asyncState);
        }

        public View_Course_Resource[] EndGetResourceForUser(System.IAsyncResult result)
        {
            return base.Channel.EndGetResourceForUser(result);
        }

        public View_Course_ResourceLearn[] GetResourceLearnForUser(int userId)
        {
            // Learning cases and other resources have their own operations and element types,
            // View_Course_ResourceLearn and View_Course_ResourceOther, instead of sharing
            // View_Course_Resource.
            return base.Channel.GetResourceLearnForUser(userId);
        }

        public System.IAsyncResult BeginGetResourceLearnForUser(int userId, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetResourceLearnForUser(userId, callback, asyncState);
        }

        public View_Course_ResourceLearn[] EndGetResourceLearnForUser(System.IAsyncResult result)
        {
            return base.Channel.EndGetResourceLearnForUser(result);
        }

        public View_Course_ResourceOther[] GetResourceOtherForUser(int userId)
        {
            return base.Channel.GetResourceOtherForUser(userId);
        }

        public System.IAsyncResult BeginGetResourceOtherForUser(int userId, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetResourceOtherForUser(userId, callback, asyncState);
        }

        public View_Course_ResourceOther[] EndGetResourceOtherForUser(System.IAsyncResult result)
        {
            return base.Channel.EndGetResourceOtherForUser(result);
        }

        public string GetResourceMediaFile(long resourceId)
        {
            // GetResourceMediaFile and GetResourceMediaUrl take the same long resource id and both
            // return a plain string. What each string holds is decided by the service, not by this
            // client.
            return base.Channel.GetResourceMediaFile(resourceId);
        }

        public System.IAsyncResult BeginGetResourceMediaFile(long resourceId, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetResourceMediaFile(resourceId, callback, asyncState);
        }

        public string EndGetResourceMediaFile(System.IAsyncResult result)
        {
            return base.Channel.EndGetResourceMediaFile(result);
        }

        public string GetResourceMediaUrl(long resourceId)
        {
            return base.Channel.GetResourceMediaUrl(resourceId);
        }

        public System.IAsyncResult BeginGetResourceMediaUrl(long resourceId, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetResourceMediaUrl(resourceId, callback, asyncState);
        }

        public string EndGetResourceMediaUrl(System.IAsyncResult result)
        {
            return base.Channel.EndGetResourceMediaUrl(result);
        }

        public View_Course[] GetCourses()
        {
            // GetCourses takes no argument, while GetMyCourses and GetMyLearnCaseCourses each take
            // a userId. All three return View_Course arrays.
            return base.Channel.GetCourses();
        }

        public System.IAsyncResult BeginGetCourses(System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetCourses(callback, asyncState);
        }

        public View_Course[] EndGetCourses(System.IAsyncResult result)
        {
            return base.Channel.EndGetCourses(result);
        }

        public View_Course[] GetMyCourses(int userId)
        {
            return base.Channel.GetMyCourses(userId);
        }

        public System.IAsyncResult BeginGetMyCourses(int userId, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetMyCourses(userId, callback, asyncState);
        }

        public View_Course[] EndGetMyCourses(System.IAsyncResult result)
        {
            return base.Channel.EndGetMyCourses(result);
        }

        public View_Course[] GetMyLearnCaseCourses(int userId)
        {
            return base.Channel.GetMyLearnCaseCourses(userId);
        }

        public System.IAsyncResult BeginGetMyLearnCaseCourses(int userId, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetMyLearnCaseCourses(userId, callback, asyncState);
        }

        public View_Course[] EndGetMyLearnCaseCourses(System.IAsyncResult result)
        {
            return base.Channel.EndGetMyLearnCaseCourses(result);
        }

        public Course_Toc[] GetCourse_Tocs(int parentId)
        {
            // The argument is named parentId, and each returned Course_Toc carries its own TocId
            // and CourseId along with the Kid flag.
            return base.Channel.GetCourse_Tocs(parentId);
        }

        public System.IAsyncResult BeginGetCourse_Tocs(int parentId, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetCourse_Tocs(parentId, callback, asyncState);
        }

        public Course_Toc[] EndGetCourse_Tocs(System.IAsyncResult result)
        {
            return base.Channel.EndGetCourse_Tocs(result);
        }

        public string GetTocPathTitle(int tocId)
        {
            // Returns one string for a chapter id, in contrast to GetCourse_Tocs, which returns
            // rows.
            return base.Channel.GetTocPathTitle(tocId);
        }

        public System.IAsyncResult BeginGetTocPathTitle(int tocId, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetTocPathTitle(tocId, callback, asyncState);
        }

        public string EndGetTocPathTitle(System.IAsyncResult result)
        {
            return base.Channel.EndGetTocPathTitle(result);
        }

        public View_Course_Resource UploadResource(Course_Resource_Upload resource_Up)
        {
            // Sends a Course_Resource_Upload and receives the richer View_Course_Resource from the
            // service. The learning-case and other-resource uploads follow the same pattern with
            // their own types.
            return base.Channel.UploadResource(resource_Up);
        }

        public System.IAsyncResult BeginUploadResource(Course_Resource_Upload resource_Up, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginUploadResource(resource_Up, callback, asyncState);
        }

        public View_Course_Resource EndUploadResource(System.IAsyncResult result)
        {
            return base.Channel.EndUploadResource(result);
        }

        public View_Course_ResourceLearn UploadResourceLearn(Course_ResourceLearn_Upload learn_Up)
        {
            return base.Channel.UploadResourceLearn(learn_Up);
        }

        public System.IAsyncResult BeginUploadResourceLearn(Course_ResourceLearn_Upload learn_Up, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginUploadResourceLearn(learn_Up, callback, asyncState);
        }

        public View_Course_ResourceLearn EndUploadResourceLearn(System.IAsyncResult result)
        {
            return base.Channel.EndUploadResourceLearn(result);
        }

        public View_Course_ResourceOther UploadResourceOther(Course_ResourceOther_Upload other_Up)
        {
            return base.Channel.UploadResourceOther(other_Up);
        }

        public System.IAsyncResult BeginUploadResourceOther(Course_ResourceOther_Upload other_Up, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginUploadResourceOther(other_Up, callback, asyncState);
        }

        public View_Course_ResourceOther EndUploadResourceOther(System.IAsyncResult result)
        {
            return base.Channel.EndUploadResourceOther(result);
        }

        public bool DeleteResource(out string message, long resourceId)
        {
            // Returns the success flag together with the service's text in message. A caller with
            // a false result can read message to learn why.
            return base.Channel.DeleteResource(out message, resourceId);
        }

        public System.IAsyncResult BeginDeleteResource(long resourceId, System.AsyncCallback callback, object asyncState)
        {
            // Begin takes only the id. message exists only on EndDeleteResource, so the
            // asynchronous caller gets the text there, together with the bool.
            return base.Channel.BeginDeleteResource(resourceId, callback, asyncState);
        }

        public bool EndDeleteResource(out string message, System.IAsyncResult result)
        {
            return base.Channel.EndDeleteResource(out message, result);
        }

        public bool DeleteResourceLearn(out string message, long resLearnId)
        {
            return base.Channel.DeleteResourceLearn(out message, resLearnId);
        }

        public System.IAsyncResult BeginDeleteResourceLearn(long resLearnId, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginDeleteResourceLearn(resLearnId, callback, asyncState);
        }

        public bool EndDeleteResourceLearn(out string message, System.IAsyncResult result)
        {
            return base.Channel.EndDeleteResourceLearn(out message, result);
        }

        public bool DeleteResourceOther(out string message, long resourceOtherId)
        {
            return base.Channel.DeleteResourceOther(out message, resourceOtherId);
        }

        public System.IAsyncResult BeginDeleteResourceOther(long resourceOtherId, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginDeleteResourceOther(resourceOtherId, callback, asyncState);
        }

        public bool EndDeleteResourceOther(out string message, System.IAsyncResult result)
        {
            return base.Channel.EndDeleteResourceOther(out message, result);
        }

        public long UploadQuestion(Course_Resource_Question_Insert question)
        {
            // UploadQuestion and UploadQuestionLearn differ only in the contract they post, a
            // resource question or a learning-case question. Both return a long from the service.
            return base.Channel.UploadQuestion(question);
        }

        public System.IAsyncResult BeginUploadQuestion(Course_Resource_Question_Insert question, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginUploadQuestion(question, callback, asyncState);
        }

        public long EndUploadQuestion(System.IAsyncResult result)
        {
            return base.Channel.EndUploadQuestion(result);
        }

        public long UploadQuestionLearn(Course_ResourceLearn_Question_Insert question)
        {
            return base.Channel.UploadQuestionLearn(question);
        }

        public System.IAsyncResult BeginUploadQuestionLearn(Course_ResourceLearn_Question_Insert question, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginUploadQuestionLearn(question, callback, asyncState);
        }

        public long EndUploadQuestionLearn(System.IAsyncResult result)
        {
            return base.Channel.EndUploadQuestionLearn(result);
        }

        public bool StoreBinaryToDatabase(out string message, string tableName, string keyFieldName, object keyFieldValue, string fieldName, byte[] value)
        {
            // The table name, key column name, key value and target column name travel as separate
            // strings alongside the bytes. keyFieldValue is typed object, so its runtime type is
            // sent with it and must be one DataContractSerializer knows, such as int or long.
            return base.Channel.StoreBinaryToDatabase(out message, tableName, keyFieldName, keyFieldValue, fieldName, value);
        }

        public System.IAsyncResult BeginStoreBinaryToDatabase(string tableName, string keyFieldName, object keyFieldValue, string fieldName, byte[] value, System.AsyncCallback callback, object asyncState)
        {
            // Begin carries every input but not message. The success flag and message both come
            // back from EndStoreBinaryToDatabase.
            return base.Channel.BeginStoreBinaryToDatabase(tableName, keyFieldName, keyFieldValue, fieldName, value, callback, asyncState);
        }

        public bool EndStoreBinaryToDatabase(out string message, System.IAsyncResult result)
        {
            return base.Channel.EndStoreBinaryToDatabase(out message, result);
        }

        public bool StoreStringMAXToDatabase(out string message, string tableName, string keyFieldName, object keyFieldValue, string fieldName, string value)
        {
            // Same shape as StoreBinaryToDatabase, but with a string value in place of the byte
            // array.
            return base.Channel.StoreStringMAXToDatabase(out message, tableName, keyFieldName, keyFieldValue, fieldName, value);
        }

        public System.IAsyncResult BeginStoreStringMAXToDatabase(string tableName, string keyFieldName, object keyFieldValue, string fieldName, string value, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginStoreStringMAXToDatabase(tableName, keyFieldName, keyFieldValue, fieldName, value, callback, asyncState);
        }

        public bool EndStoreStringMAXToDatabase(out string message, System.IAsyncResult result)
        {
            return base.Channel.EndStoreStringMAXToDatabase(out message, result);
        }

        public view_Course_Resource_Question[] GetCourse_Resource_Question(long resourceId)
        {
            // Returns view_Course_Resource_Question rows for one long resource id. Each row has
            // QuestionID and Answer but no UserId.
            return base.Channel.GetCourse_Resource_Question(resourceId);
        }

        public System.IAsyncResult BeginGetCourse_Resource_Question(long resourceId, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetCourse_Resource_Question(resourceId, callback, asyncState);
        }

        public view_Course_Resource_Question[] EndGetCourse_Resource_Question(System.IAsyncResult result)
        {
            return base.Channel.EndGetCourse_Resource_Question(result);
        }

        public view_Course_ResourceLearn_Question[] GetCourse_ResourceLearn_Question(long resLearnId)
        {
            return base.Channel.GetCourse_ResourceLearn_Question(resLearnId);
        }

        public System.IAsyncResult BeginGetCourse_ResourceLearn_Question(long resLearnId, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetCourse_ResourceLearn_Question(resLearnId, callback, asyncState);
        }

        public view_Course_ResourceLearn_Question[] EndGetCourse_ResourceLearn_Question(System.IAsyncResult result)
        {
            return base.Channel.EndGetCourse_ResourceLearn_Question(result);
        }

        public bool DeleteQuestion(long questionID)
        {
            // DeleteQuestion and DeleteQuestionLearn return only a bool, with no out message,
            // unlike the resource delete operations.
            return base.Channel.DeleteQuestion(questionID);
        }

        public System.IAsyncResult BeginDeleteQuestion(long questionID, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginDeleteQuestion(questionID, callback, asyncState);
        }

        public bool EndDeleteQuestion(System.IAsyncResult result)
        {
            return base.Channel.EndDeleteQuestion(result);
        }

        public bool DeleteQuestionLearn(long questionID)
        {
            return base.Channel.DeleteQuestionLearn(questionID);
        }

        public System.IAsyncResult BeginDeleteQuestionLearn(long questionID, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginDeleteQuestionLearn(questionID, callback, asyncState);
        }

        public bool EndDeleteQuestionLearn(System.IAsyncResult result)
        {
            return base.Channel.EndDeleteQuestionLearn(result);
        }

        public View_Resource[] GetResource_Search(int id, int userId, string searchtext, int pagesize, int page)
        {
            // Results come in pages: pagesize and page select the slice, and each row's ReCount
            // gives the total. For example, with pagesize 10 and ReCount 31, a caller needs 4
            // pages, which is 31 / 10 rounded up. An empty array means the requested page has no
            // rows.
            return base.Channel.GetResource_Search(id, userId, searchtext, pagesize, page);
        }

        public System.IAsyncResult BeginGetResource_Search(int id, int userId, string searchtext, int pagesize, int page, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetResource_Search(id, userId, searchtext, pagesize, page, callback, asyncState);
        }

        public View_Resource[] EndGetResource_Search(System.IAsyncResult result)
        {
            return base.Channel.EndGetResource_Search(result);
        }

        public View_Resource[] GetResource_SearchABCD(int id, int userId, string searchtext, string appraisalResult, int pagesize, int page)
        {
            // Same as GetResource_Search, with one more filter string, appraisalResult, placed
            // before the paging arguments.
            return base.Channel.GetResource_SearchABCD(id, userId, searchtext, appraisalResult, pagesize, page);
        }

        public System.IAsyncResult BeginGetResource_SearchABCD(int id, int userId, string searchtext, string appraisalResult, int pagesize, int page, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetResource_SearchABCD(id, userId, searchtext, appraisalResult, pagesize, page, callback, asyncState);
        }

        public View_Resource[] EndGetResource_SearchABCD(System.IAsyncResult result)
        {
            return base.Channel.EndGetResource_SearchABCD(result);
        }

        public View_ResourceOther[] GetResourceOther_Search(int id, int userId, string searchtext, int pagesize, int page)
        {
            // Returns View_ResourceOther rows, whose ReCount is likewise the total across all
            // pages rather than the count in this array.
            return base.Channel.GetResourceOther_Search(id, userId, searchtext, pagesize, page);
        }

        public System.IAsyncResult BeginGetResourceOther_Search(int id, int userId, string searchtext, int pagesize, int page, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetResourceOther_Search(id, userId, searchtext, pagesize, page, callback, asyncState);
        }

        public View_ResourceOther[] EndGetResourceOther_Search(System.IAsyncResult result)
        {
            return base.Channel.EndGetResourceOther_Search(result);
        }

        public System.Data.DataSet GetDataSet(out string message, string sql)
        {
            // The sql text is forwarded exactly as given, and a DataSet comes back with message. A
            // DataSet serializes together with its schema, so its tables arrive with their column
            // types.
            return base.Channel.GetDataSet(out message, sql);
        }

        public System.IAsyncResult BeginGetDataSet(string sql, System.AsyncCallback callback, object asyncState)
        {
            // Begin sends only the sql. The DataSet and message both come from EndGetDataSet.
            return base.Channel.BeginGetDataSet(sql, callback, asyncState);
        }

        public System.Data.DataSet EndGetDataSet(out string message, System.IAsyncResult result)
        {
            return base.Channel.EndGetDataSet(out message, result);
        }

        public bool ReadBinaryFromDatabase(out byte[] value, out string message, string tableName, string keyFieldName, object keyFieldValue, string fieldName)
        {
            // Has two out parameters: value receives the bytes and message the service's text,
            // while the bool is the result. The table, key and column arguments mirror those of
            // StoreBinaryToDatabase.
            return base.Channel.ReadBinaryFromDatabase(out value, out message, tableName, keyFieldName, keyFieldValue, fieldName);
        }

        public System.IAsyncResult BeginReadBinaryFromDatabase(string tableName, string keyFieldName, object keyFieldValue, string fieldName, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginReadBinaryFromDatabase(tableName, keyFieldName, keyFieldValue, fieldName, callback, asyncState);
        }

        /// <summary>
        /// Under the asynchronous pattern, End must receive the IAsyncResult from
        /// BeginReadBinaryFromDatabase. It fills both out parameters, which the Begin call cannot
        /// supply.
        /// </summary>
        public bool EndReadBinaryFromDatabase(out byte[] value, out string message, System.IAsyncResult result)
        {
            return base.Channel.EndReadBinaryFromDatabase(out value, out message, result);
        }

        public bool Update_ResourceLearn_Res(long resLearnId)
        {
            // Takes a long learning-case id and returns only a bool, with no message.
            return base.Channel.Update_ResourceLearn_Res(resLearnId);
        }

        public System.IAsyncResult BeginUpdate_ResourceLearn_Res(long resLearnId, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginUpdate_ResourceLearn_Res(resLearnId, callback, asyncState);
        }

        public bool EndUpdate_ResourceLearn_Res(System.IAsyncResult result)
        {
            return base.Channel.EndUpdate_ResourceLearn_Res(result);
        }
    }
}
