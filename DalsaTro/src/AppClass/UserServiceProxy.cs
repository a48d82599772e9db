/*
 * Wraps each call of the data service in a static method that posts named form fields and reads
 * the JSON answer. Every public method hands its field names and values as alternating strings to
 * Status or Result, which call Post and turn any exception into a failed ServiceStatus carrying
 * the exception's message. Post builds the form from those pairs, posts it to
 * settings.BaseAddressUrl joined to the call name with '/', and deserializes the whole response
 * body into the requested type. Each request reads settings.BaseAddressUrl when it is made, so it
 * must hold the service's address before the first call.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using SharedLibraries;

namespace DalsaTro.AppClass
{
    /// <summary>
    /// Client of the Jalmetix data service at settings.BaseAddressUrl. Each call is one HTTP POST of
    /// form fields to BaseAddressUrl/&lt;call&gt;, answered in JSON. A call that fails gives a status
    /// whose Success is false and whose Message says why; it does not throw.
    /// </summary>
    public static class UserServiceProxy
    {
        public static ShareTypes.ServiceStatus Login(ShareTypes.AppUserCredentail credentials)
        {
            // The credentials' ServerIP is not sent; only the user name and password go into the
            // form.
            return Status("Login", "UserName", credentials.UserName, "Password", credentials.Password);
        }

        public static ShareTypes.ServiceResult<List<string>> GetSourcedata(string modality, string userName)
        {
            return Result<List<string>>("GetSourcedata", "Modality", modality, "UserName", userName);
        }

        public static ShareTypes.ServiceResult<List<string>> GetMrnPrefix(string modality, string userName)
        {
            return Result<List<string>>("GetMrnPrefix", "Modality", modality, "UserName", userName);
        }

        public static ShareTypes.ServiceResult<List<string>> GetAccPrefix(string modality, string userName)
        {
            return Result<List<string>>("GetAccPrefix", "Modality", modality, "UserName", userName);
        }

        public static ShareTypes.ServiceResult<ShareTypes.Source> GetSourceFields(string modality, string userName, string source)
        {
            return Result<ShareTypes.Source>("GetSourceFields", "Modality", modality, "UserName", userName, "Source", source);
        }

        public static ShareTypes.ServiceResult<List<ShareTypes.Patient>> GetDBdata(string mrn, string name, string dob, string sex)
        {
            // A null argument is still sent, as an empty field, because Post replaces null values
            // with empty strings.
            return Result<List<ShareTypes.Patient>>("GetDBdata", "MRN", mrn, "Name", name, "DOB", dob, "Sex", sex);
        }

        public static ShareTypes.ServiceStatus DataUpload(string folder, string fileName, byte[] data)
        {
            // The bytes travel as Base64 text in a form field, which is four characters for every
            // three bytes, e.g. 3 bytes become 4 characters.
            return Status("DataUpload", "Folder", folder, "FileName", fileName, "Data", Convert.ToBase64String(data));
        }

        /// <summary>
        /// "OK" when the folder's chunks were joined, else why not.
        /// </summary>
        public static string Merge(string folder)
        {
            ShareTypes.ServiceStatus status = Status("Merge", "Folder", folder);
            // Folds the status into one string: success gives the literal "OK", failure the
            // service's message or the caught exception's message.
            return status.Success ? "OK" : status.Message;
        }

        public static ShareTypes.ServiceStatus CancelDataUpload(string folder)
        {
            return Status("CancelDataUpload", "Folder", folder);
        }

        /// <summary>
        /// The help page's address is in Message.
        /// </summary>
        public static ShareTypes.ServiceStatus GetHelpPageURL()
        {
            return Status("GetHelpPageURL");
        }

        private static ShareTypes.ServiceStatus Status(string call, params string[] fields)
        {
            try
            {
                // Any exception from the request or the deserialization, such as a network failure
                // or a malformed answer, comes back as a failed status.
                return Post<ShareTypes.ServiceStatus>(call, fields);
            }
            catch (Exception ex)
            {
                return Failed(ex);
            }
        }

        private static ShareTypes.ServiceResult<T> Result<T>(string call, params string[] fields)
        {
            try
            {
                return Post<ShareTypes.ServiceResult<T>>(call, fields);
            }
            catch (Exception ex)
            {
                // On failure Result keeps its default, null for reference types, and only Status
                // is filled.
                return new ShareTypes.ServiceResult<T> { Status = Failed(ex) };
            }
        }

        private static ShareTypes.ServiceStatus Failed(Exception ex)
        {
            return new ShareTypes.ServiceStatus { Success = false, Message = ex.Message };
        }

        /// <summary>
        /// fields holds name, value, name, value, ...
        /// </summary>
        private static T Post<T>(string call, string[] fields)
        {
            NameValueCollection values = new NameValueCollection();
            // Stepping by two pairs fields[i] as the name with fields[i + 1] as its value; Login's
            // four strings give two fields, and GetHelpPageURL's none give an empty form.
            for (int i = 0; i < fields.Length; i += 2)
            {
                // A null value becomes an empty string, so the field is still sent, just with no
                // text.
                values.Add(fields[i], fields[i + 1] ?? string.Empty);
            }
            // UploadValues sends the collection as a form-urlencoded POST body and returns the
            // whole response as bytes, which the MemoryStream wraps for the serializer.
            using (WebClient client = new WebClient())
            using (MemoryStream answer = new MemoryStream(client.UploadValues(ShareTypes.settings.BaseAddressUrl + "/" + call, values)))
            {
                // With no data-contract attributes on these types, the serializer matches JSON
                // members to the public property names of T, e.g. Success and Message for
                // ServiceStatus.
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(answer);
            }
        }
    }
}
