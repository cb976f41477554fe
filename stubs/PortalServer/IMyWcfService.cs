// Portal stand-in: the server side of the portal's IMyWcf contract, synchronous operations only,
// with the same names, parameters and SOAP actions as the client's contract.
using System.ServiceModel;
using ZalneNix.ServiceReferenceMv;

namespace PortalServer
{
    [ServiceContract(Name = "IMyWcf", Namespace = "http://tempuri.org/")]
    public interface IMyWcfService
    {
        [OperationContract]
        UserProfile GetUser(string username, string password);

        [OperationContract]
        View_Course_Resource[] GetResourceForUserNoAudi(int userId);

        [OperationContract]
        View_Course_Resource[] GetResourceForUser(int userId);

        [OperationContract]
        View_Course_ResourceLearn[] GetResourceLearnForUser(int userId);

        [OperationContract]
        View_Course_ResourceOther[] GetResourceOtherForUser(int userId);

        [OperationContract]
        string GetResourceMediaFile(long resourceId);

        [OperationContract]
        string GetResourceMediaUrl(long resourceId);

        [OperationContract]
        View_Course[] GetCourses();

        [OperationContract]
        View_Course[] GetMyCourses(int userId);

        [OperationContract]
        View_Course[] GetMyLearnCaseCourses(int userId);

        [OperationContract]
        Course_Toc[] GetCourse_Tocs(int parentId);

        [OperationContract]
        string GetTocPathTitle(int tocId);

        [OperationContract]
        View_Course_Resource UploadResource(Course_Resource_Upload resource_Up);

        [OperationContract]
        View_Course_ResourceLearn UploadResourceLearn(Course_ResourceLearn_Upload learn_Up);

        [OperationContract]
        View_Course_ResourceOther UploadResourceOther(Course_ResourceOther_Upload other_Up);

        [OperationContract]
        bool DeleteResource(out string message, long resourceId);

        [OperationContract]
        bool DeleteResourceLearn(out string message, long resLearnId);

        [OperationContract]
        bool DeleteResourceOther(out string message, long resourceOtherId);

        [OperationContract]
        long UploadQuestion(Course_Resource_Question_Insert question);

        [OperationContract]
        long UploadQuestionLearn(Course_ResourceLearn_Question_Insert question);

        [OperationContract]
        bool StoreBinaryToDatabase(out string message, string tableName, string keyFieldName, object keyFieldValue, string fieldName, byte[] value);

        [OperationContract]
        bool StoreStringMAXToDatabase(out string message, string tableName, string keyFieldName, object keyFieldValue, string fieldName, string value);

        [OperationContract]
        view_Course_Resource_Question[] GetCourse_Resource_Question(long resourceId);

        [OperationContract]
        view_Course_ResourceLearn_Question[] GetCourse_ResourceLearn_Question(long resLearnId);

        [OperationContract]
        bool DeleteQuestion(long questionID);

        [OperationContract]
        bool DeleteQuestionLearn(long questionID);

        [OperationContract]
        View_Resource[] GetResource_Search(int id, int userId, string searchtext, int pagesize, int page);

        [OperationContract]
        View_Resource[] GetResource_SearchABCD(int id, int userId, string searchtext, string appraisalResult, int pagesize, int page);

        [OperationContract]
        View_ResourceOther[] GetResourceOther_Search(int id, int userId, string searchtext, int pagesize, int page);

        [OperationContract]
        System.Data.DataSet GetDataSet(out string message, string sql);

        [OperationContract]
        bool ReadBinaryFromDatabase(out byte[] value, out string message, string tableName, string keyFieldName, object keyFieldValue, string fieldName);

        [OperationContract]
        bool Update_ResourceLearn_Res(long resLearnId);
    }
}
