/*
 * Carries out cloud-drive operations requested as plain strings and reports each outcome through
 * Send.SendCopyData, tagged with a per-operation callback code. Each public method logs its start,
 * splits or trims its argument, calls the matching SkyDriveFunc method on a fresh instance,
 * converts the result to text with a trailing NUL, and sends it. No state is shared between calls
 * apart from the log path, so the methods can be called in any order. Progress is written with
 * WritePrivateProfileStringW to one INI key, so the file shows only the most recent step rather
 * than a history.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SkyDrive
{
    class Interface_SkyDriveFunc
    {
        /// <summary>
        /// Built from Application.StartupPath, the directory holding the running executable, so the
        /// log sits beside the program rather than in the current working directory.
        /// </summary>
        public string SKYDRIVE_LOG_PATH = Application.StartupPath + @"\SkyDriveLog.ini";
        /// <summary>
        /// These codes go as the first argument of every SendCopyData call and tell the receiver
        /// which operation a message belongs to; Browse and BrowseEX each send several messages
        /// under one code.
        /// </summary>
        private const int CALLBACK_SKYDRIVE_BROWSE = 0x9001;   //36865
        private const int CALLBACK_SKYDRIVE_DOWNLOAD = 0x9002;   //36866
        private const int CALLBACK_SKYDRIVE_UPLOAD = 0x9003;   //36867
        private const int CALLBACK_SKYDRIVE_DELETE = 0x9004;   //36868
        private const int CALLBACK_SKYDRIVE_MOVE = 0x9005;   //36869
        private const int CALLBACK_SKYDRIVE_CREATE = 0x9006;   //36870
        private const int CALLBACK_SKYDRIVE_RENAME = 0x9007;   //36871
        private const int CALLBACK_SKYDRIVE_LOGIN = 0x9008;   //36872
        private const int CALLBACK_SKYDRIVE_BROWSE_EX = 0x9009;   //36873

        //define C++ DLL function
        [DllImport("Kernel32.DLL", EntryPoint = "WritePrivateProfileStringW",
        CharSet = CharSet.Unicode, SetLastError = true)]
        public extern static IntPtr WritePrivateProfileStringW(string lpApplicationName,
                string lpKeyName, string lpString, string lpFileName);

        /// <summary>
        /// Login
        /// </summary>
        public void Login()
        {
            // Every log call writes section "SkyDrive", key "SkyDrive.exe", so each call replaces
            // the previous value; after a crash the file holds the last step reached, for example
            // "Login...Processing" if the call never returned.
            WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Login...Start", SKYDRIVE_LOG_PATH);
                SkyDriveFunc skydrivetoolbox = new SkyDriveFunc();
                Send send = new Send();
                string strResult = "";

                WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Login...Processing", SKYDRIVE_LOG_PATH);
                strResult = skydrivetoolbox.Login();
                WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Login...SendCopyData to SkyDrive.dll", SKYDRIVE_LOG_PATH);
                // The login result string is forwarded unchanged apart from the appended NUL, so
                // the receiver gets exactly what SkyDriveFunc.Login returned.
                send.SendCopyData(CALLBACK_SKYDRIVE_LOGIN, strResult + "\0");
            WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Login...Done", SKYDRIVE_LOG_PATH);
        }

        /// <summary>
        /// Browse file info with id include some attributes
        /// </summary>
        /// <param name="strParameter"></param>
        public void Browse(string strParameter)
        {
            WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Browse...Start", SKYDRIVE_LOG_PATH);
                Send send = new Send();
                SkyDriveFunc skydrivetoolbox = new SkyDriveFunc();

                FileInfo fi;
                WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Browse...Processing", SKYDRIVE_LOG_PATH);
                // The parameter is passed as one trimmed string with no splitting, so an id
                // containing '*' reaches SkyDriveFunc intact.
                fi = skydrivetoolbox.Browse(strParameter.Trim());

                string strResult = "";

                // Only status 1 produces a listing; any other status skips straight to the final
                // status message, so the receiver gets a single message on failure.
                if (fi.StatusCode == 1)
                {
                    WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Browse...SendCopyData to SkyDrive.dll", SKYDRIVE_LOG_PATH);
                    // The count goes first so the receiver knows how many records follow; with two
                    // entries the sequence is "BrowseSize: 2", two records, then "1".
                    send.SendCopyData(CALLBACK_SKYDRIVE_BROWSE, "BrowseSize: " + fi.Size.ToString() + "\0");//send infomation size
                    WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Browse...BrowseSize: " + fi.Size.ToString(), SKYDRIVE_LOG_PATH);
                    // fi.Size drives the loop, so fi.info must hold at least that many entries or
                    // indexing throws partway through, after some records are already sent.
                    for (int i = 0; i < fi.Size; i++)    //arrray
                    {
                        // Each record is a '*'-separated list of fields, each written as name,
                        // "<$> ", value, e.g. "FileID<$> a1*FileName<$> x.txt*FileSize<$>
                        // 10*FileType<$> file*FileTime<$> t".
                        strResult = "FileID<$> " + fi.info[i].FileID + "*FileName<$> " + fi.info[i].FileName
                            + "*FileSize<$> " + fi.info[i].FileSize + "*FileType<$> " + fi.info[i].FileType + "*FileTime<$> " + fi.info[i].FileModifiedTime;

                        WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Browse...FileName: " + fi.info[i].FileName, SKYDRIVE_LOG_PATH);
                        send.SendCopyData(CALLBACK_SKYDRIVE_BROWSE, strResult + "\0");
                    }
                }

                // The status code is always sent last, on success and failure alike, so the
                // receiver can treat it as the end of a browse sequence.
                send.SendCopyData(CALLBACK_SKYDRIVE_BROWSE, fi.StatusCode.ToString() + "\0");//keyword
            WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Browse...Done", SKYDRIVE_LOG_PATH);
        }

        public void BrowseEX(string strParameter)
        {
            // The log text matches Browse exactly, so the INI file cannot tell which of the two
            // browse methods ran.
            WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Browse...Start", SKYDRIVE_LOG_PATH);
            Send send = new Send();
            SkyDriveFunc skydrivetoolbox = new SkyDriveFunc();

            FileInfo fi;
            WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Browse...Processing", SKYDRIVE_LOG_PATH);
            fi = skydrivetoolbox.BrowseEX(strParameter.Trim());

            string strResult = "";

                if (fi.StatusCode == 1)
                {
                    WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Browse...SendCopyData to SkyDrive.dll", SKYDRIVE_LOG_PATH);
                    // Same protocol as Browse (count, records, status) but under the BROWSE_EX
                    // code, keeping the two listing formats apart for the receiver.
                    send.SendCopyData(CALLBACK_SKYDRIVE_BROWSE_EX, "BrowseSize: " + fi.Size.ToString() + "\0");//send infomation size
                    WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Browse...BrowseSize: " + fi.Size.ToString(), SKYDRIVE_LOG_PATH);
                    for (int i = 0; i < fi.Size; i++)    //arrray
                    {
                        // Extends the Browse record with ThumbnailUrl and OriginalUrl fields in
                        // the same name-"<$> "-value form, appended after FileTime.
                        strResult = "FileID<$> " + fi.info[i].FileID + "*FileName<$> " + fi.info[i].FileName
                            + "*FileSize<$> " + fi.info[i].FileSize + "*FileType<$> " + fi.info[i].FileType + "*FileTime<$> " + fi.info[i].FileModifiedTime
                            + "*ThumbnailUrl<$> " + fi.info[i].ThumbnailUrl + "*OriginalUrl<$> " + fi.info[i].OriginalUrl;

                        WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Browse...FileName: " + fi.info[i].FileName, SKYDRIVE_LOG_PATH);
                        send.SendCopyData(CALLBACK_SKYDRIVE_BROWSE_EX, strResult + "\0");
                    }
                }

                send.SendCopyData(CALLBACK_SKYDRIVE_BROWSE_EX, fi.StatusCode.ToString() + "\0");//keyword
            WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Browse...Done", SKYDRIVE_LOG_PATH);
        }

        public void Upload(string strParameter)
        {
                WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Upload...Start", SKYDRIVE_LOG_PATH);
                // Expects "id*path*name"; for "f1*C:\a.txt*a.txt" the parts are "f1", "C:\a.txt"
                // and "a.txt". Fewer than three parts throws IndexOutOfRangeException before
                // anything is sent, and extra parts are ignored.
                string[] strParameters = strParameter.Split('*');
                string strID = strParameters[0];
                string strPath = strParameters[1];
            string strResultName = strParameters[2];
            int iReturn = 0;

                Send send = new Send();
                SkyDriveFunc skydrivetoolbox = new SkyDriveFunc();

                WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Upload...Processing", SKYDRIVE_LOG_PATH);
            // Each part is trimmed only here, so spaces around the '*' separators in the request
            // are tolerated.
            iReturn = skydrivetoolbox.Upload(strID.Trim(), strPath.Trim(), strResultName.Trim());

            WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Upload...SendCopyData to SkyDrive.dll", SKYDRIVE_LOG_PATH);
            // The integer result is sent as decimal text, e.g. 0 becomes "0\0"; the meaning of the
            // value comes from SkyDriveFunc.Upload.
            send.SendCopyData(CALLBACK_SKYDRIVE_UPLOAD, iReturn.ToString() + "\0");
            WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Upload...Done", SKYDRIVE_LOG_PATH);
        }

        public void Download(string strParameter)
        {
            WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Download...Start", SKYDRIVE_LOG_PATH);
                // Expects "id*path"; a parameter without '*' throws when reading the second part,
                // so no download result is sent.
                string[] strParameters = strParameter.Split('*');
                string strID = strParameters[0];
                string strPath = strParameters[1];
            int iReturn = 0;

                Send send = new Send();
                SkyDriveFunc skydrivetoolbox = new SkyDriveFunc();

                WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Download...Processing", SKYDRIVE_LOG_PATH);
            iReturn = skydrivetoolbox.Download(strID.Trim(), strPath.Trim());

                WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Download...SendCopyData to SkyDrive.dll", SKYDRIVE_LOG_PATH);
            send.SendCopyData(CALLBACK_SKYDRIVE_DOWNLOAD, iReturn.ToString() + "\0");
            WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Download...Done", SKYDRIVE_LOG_PATH);
        }

        /// <summary>
        /// The argument order is name first, then parent id, the reverse of Upload and Download,
        /// which put the id first.
        /// </summary>
        public void CreateNewFolder(string strParameter)
        {
            WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "CreateNewFolder...Start", SKYDRIVE_LOG_PATH);
                // For "Photos*root" the folder name is "Photos" and the parent id is "root"; a
                // missing '*' throws before SkyDriveFunc is called.
                string[] strParameters = strParameter.Split('*');
                string strName = strParameters[0];
                string strParentID = strParameters[1];
            int iReturn = 0;

                Send send = new Send();
                SkyDriveFunc skydrivetoolbox = new SkyDriveFunc();

                WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "CreateNewFolder...Processing", SKYDRIVE_LOG_PATH);
            iReturn = skydrivetoolbox.CreateNewFolder(strName.Trim(), strParentID.Trim());

                WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "CreateNewFolder...SendCopyData to SkyDrive.dll", SKYDRIVE_LOG_PATH);
            send.SendCopyData(CALLBACK_SKYDRIVE_CREATE, iReturn.ToString() + "\0");
            WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "CreateNewFolder...Done", SKYDRIVE_LOG_PATH);
        }

        public void Delete(string strParameter)
        {
            WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Delete...Start", SKYDRIVE_LOG_PATH);
                // Unlike the other single-item operations, Delete does not split, so the whole
                // trimmed parameter is taken as the id.
                string strID = strParameter;
            int iReturn = 0;

                Send send = new Send();
                SkyDriveFunc skydrivetoolbox = new SkyDriveFunc();

                WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Delete...Processing", SKYDRIVE_LOG_PATH);
            iReturn = skydrivetoolbox.Delete(strID.Trim());

                WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Delete...SendCopyData to SkyDrive.dll", SKYDRIVE_LOG_PATH);
            send.SendCopyData(CALLBACK_SKYDRIVE_DELETE, iReturn.ToString() + "\0");
            WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Delete...Done", SKYDRIVE_LOG_PATH);
        }

        /// <summary>
        /// Expects "sourceId*destinationId"; only the first two parts are used, and each is trimmed
        /// before the call.
        /// </summary>
        public void Move(string strParameter)
        {
            WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Move...Start", SKYDRIVE_LOG_PATH);
                string[] strParameters = strParameter.Split('*');
                string strSourceID = strParameters[0];
                string strDestinationID = strParameters[1];            
            int iReturn = 0;

                Send send = new Send();
                SkyDriveFunc skydrivetoolbox = new SkyDriveFunc();

                WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Move...Processing", SKYDRIVE_LOG_PATH);
            // The source comes first and the destination second, matching the split order;
            // swapping them would move the wrong item.
            iReturn = skydrivetoolbox.Move(strSourceID.Trim(), strDestinationID.Trim());

                WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Move...SendCopyData to SkyDrive.dll", SKYDRIVE_LOG_PATH);
            send.SendCopyData(CALLBACK_SKYDRIVE_MOVE, iReturn.ToString() + "\0");
            WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Move...Done", SKYDRIVE_LOG_PATH);
        }

        /// <summary>
        /// Expects "id*newName"; since '*' is the separator, a name containing '*' is cut at its
        /// first '*' and the rest is dropped.
        /// </summary>
        public void Rename(string strParameter)
        {
            WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Rename...Start", SKYDRIVE_LOG_PATH);
                string[] strParameters = strParameter.Split('*');
                string strID = strParameters[0];
                string strName = strParameters[1];
            int iReturn = 0;

                Send send = new Send();
                SkyDriveFunc skydrivetoolbox = new SkyDriveFunc();

                WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Rename...Processing", SKYDRIVE_LOG_PATH);
            iReturn = skydrivetoolbox.Rename(strID.Trim(), strName.Trim());

                WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Rename...SendCopyData to SkyDrive.dll", SKYDRIVE_LOG_PATH);
            // As with the other single-result operations, one message carries the integer result,
            // so the receiver gets exactly one reply under the RENAME code.
            send.SendCopyData(CALLBACK_SKYDRIVE_RENAME, iReturn.ToString() + "\0");
            WritePrivateProfileStringW("SkyDrive", "SkyDrive.exe", "Rename...Done", SKYDRIVE_LOG_PATH);
        }
    }
}
