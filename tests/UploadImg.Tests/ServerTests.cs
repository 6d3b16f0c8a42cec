using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using ServerStub;
using UploadImg.Mode;
using Xunit;

namespace UploadImg.Tests
{
    /// <summary>Starts the stand-in server (stubs/ServerStub) on a fresh data folder for the tests that need it.</summary>
    public class StubFixture : IDisposable
    {
        public readonly string Folder = TestFiles.NewFolder();

        public StubFixture()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), Path.Combine(Folder, "data.json"));
            StubServer.Start(Folder);
        }

        public void Dispose()
        {
            StubServer.Stop();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<StubFixture> { }

    [Collection("server")]
    public class ServerTests
    {
        private readonly StubFixture stub;

        public ServerTests(StubFixture stub)
        {
            this.stub = stub;
        }

        [Fact]
        public void AlbumList_Photographer_GetsHisAlbumsWithEndTime_NoServerGivesNone()
        {
            APPConst.userId = "101";
            APPConst.userType = "";
            CommonUtil.QueryAlbumByCameraUserId("3");
            Assert.Equal(new[] { "1001", "1002" }, APPConst.TaskInfoList.Select(t => t.albumId));
            Assert.Equal("春季运动会", APPConst.TaskInfoList[0].albumName);
            Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(1798732800000).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss"), APPConst.TaskInfoList[0].EndTime);

            string server = APPConst.photoLoginServer;
            APPConst.photoLoginServer = "http://localhost:1";
            try
            {
                CommonUtil.QueryAlbumByCameraUserId("3");
                Assert.Empty(APPConst.TaskInfoList);
            }
            finally
            {
                APPConst.photoLoginServer = server;
            }
        }

        [Fact]
        public void AlbumList_PartnerTypes_GetThirdUserAlbumsWithoutLimit_OtherTypeGetsNone()
        {
            APPConst.userType = APPConst.UserType1;
            APPConst.thirdUserId = "202";
            APPConst.thirdUserType = APPConst.USER_TYPE_2;
            CommonUtil.QueryAlbumByCameraUserId(APPConst.USER_TYPE_2);
            Assert.Equal("2002", Assert.Single(APPConst.TaskInfoList).albumId);
            Assert.Equal("无限制　　　", APPConst.TaskInfoList[0].EndTime);

            CommonUtil.QueryAlbumByCameraUserId("5");
            Assert.Empty(APPConst.TaskInfoList);
        }

        [Fact]
        public void UpdateCheck_NewerVersionOffered_SameVersionNot_NoServerGivesError()
        {
            string newversion, verurl;
            Assert.Equal("", CommonUtil.GetVersionUrl(APPConst.MainVM.Version, out newversion, out verurl));
            Assert.Equal("1.0.1.0", newversion);
            Assert.Equal("http://localhost:8000/download/UploadImg.zip", verurl);
            Assert.Equal(verurl, File.ReadAllText(APPConst.PathNewExeLog));

            Assert.Equal("", CommonUtil.GetVersionUrl("1.0.1.0", out newversion, out verurl));
            Assert.Equal("", newversion);

            string server = APPConst.timerbackendServer;
            APPConst.timerbackendServer = "http://localhost:1";
            try
            {
                Assert.Equal("error", CommonUtil.GetVersionUrl("1.0.0.0", out newversion, out verurl));
            }
            finally
            {
                APPConst.timerbackendServer = server;
            }
        }

        private static string Logged()
        {
            string log = Path.Combine(APPConst.UserTempPath, "Exception.log");
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        [Fact]
        public void UpdaterDownload_SavesTheBytes_AlsoWithoutLength_MissingFileGivesFalse()
        {
            byte[] exe = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(Path.Combine(stub.Folder, "downloads", APPConst.AutoUploadImgExe), exe);
            string target = Path.Combine(APPConst.UserTempPath, APPConst.AutoUploadImgExe);
            string url = APPConst.timerDownloadServer + "/" + APPConst.AutoUploadImgExe + "?" + DateTime.Now.ToString("yyyyMMddHHmmss");

            Assert.True(CommonUtil.SaveFileFromUrl(target, url));
            Assert.Equal(exe, File.ReadAllBytes(target));
            int logged = Logged().Length;
            Assert.False(CommonUtil.SaveFileFromUrl(target, APPConst.timerDownloadServer + "/missing.exe"));
            Assert.Contains("404", Logged().Substring(logged));

            // a server that sends the file in chunks, with no content length
            var chunked = new HttpListener();
            chunked.Prefixes.Add("http://localhost:8001/");
            chunked.Start();
            chunked.BeginGetContext(ar =>
            {
                HttpListenerResponse response = chunked.EndGetContext(ar).Response;
                response.SendChunked = true;
                response.ContentType = "application/octet-stream";
                response.OutputStream.Write(exe, 0, exe.Length);
                response.Close();
            }, null);
            try
            {
                Assert.True(CommonUtil.SaveFileFromUrl(target, "http://localhost:8001/" + APPConst.AutoUploadImgExe));
            }
            finally
            {
                chunked.Stop();
            }
            Assert.Equal(exe, File.ReadAllBytes(target));
        }

        [Fact]
        public void WatermarkFetch_DownloadsTheAlbumsWatermarks_NoServerLeavesNone()
        {
            APPConst.CurTaskinfo = new VM_TaskInfo { albumId = "1001" };
            VM_ImgPage.GetInstance().GetWaterMarkInfoFromEvdevexSer();
            Assert.Equal(new[] { "se", "nw" }, APPConst.WaterMarkInfoList.Select(w => w.watermarkImgLocation));
            Assert.All(APPConst.WaterMarkInfoList, w => Assert.True(File.Exists(w.watermarkImgLocalPath)));

            string server = APPConst.evdevexServer;
            APPConst.evdevexServer = "http://localhost:1";
            try
            {
                VM_ImgPage.GetInstance().GetWaterMarkInfoFromEvdevexSer();
                Assert.Empty(APPConst.WaterMarkInfoList);
            }
            finally
            {
                APPConst.evdevexServer = server;
            }
        }

        private static void LoadFolder(string dir)
        {
            typeof(VM_Main).GetField("Path", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(APPConst.MainVM, dir);
            typeof(VM_Main).GetMethod("LoadFolderImages", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(APPConst.MainVM, null);
        }

        [Fact]
        public void FolderLoad_ListsEveryPhotoUnderItsMd5_WritesCopies_AndLoadsAgain()
        {
            string dir = TestFiles.NewFolder();
            string a = TestFiles.Photo(Path.Combine(dir, "load_a.png"), 20, 20);
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            string b = TestFiles.Photo(Path.Combine(dir, "sub", "load_b.png"), 20, 20);
            APPConst.MainVM.RecordList.Clear();

            LoadFolder(dir);
            Assert.Equal(new[] { TestFiles.Md5(a), TestFiles.Md5(b) }, APPConst.MainVM.RecordList.Select(i => i.ImgName));
            Assert.Equal(File.ReadAllBytes(b), File.ReadAllBytes(Path.Combine(APPConst.UserTempPath, "Img", "load_b.png")));

            LoadFolder(dir);
            Assert.Equal(4, APPConst.MainVM.RecordList.Count);

            string notPhotos = TestFiles.NewFolder();
            File.WriteAllText(Path.Combine(notPhotos, "notes.txt"), "not a photo");
            int logged = Logged().Length;
            LoadFolder(notPhotos);
            Assert.Contains("LoadFolderImages", Logged().Substring(logged));
        }

        [Fact]
        public void Upload_SendsEveryPhoto_ResumingWhereTheServerStopped()
        {
            string dir = TestFiles.NewFolder();
            string a = TestFiles.Photo(Path.Combine(dir, "up_a.png"), 40, 40);
            string b = TestFiles.Photo(Path.Combine(dir, "up_b.png"), 60, 60);
            APPConst.MainVM.RecordList.Clear();
            LoadFolder(dir);
            byte[] bytesB = File.ReadAllBytes(b);
            using (var client = new WebClient())
                client.UploadData(string.Format("http://localhost:8000/UploadImg?name=up_b.png&id={0}&start=0&end=5000&length={1}",
                    TestFiles.Md5(b), bytesB.Length), "POST", bytesB.Take(5000).ToArray());
            VM_ImgPage page = VM_ImgPage.GetInstance();
            page.resetVal(false);

            APPConst.MainVM.UploadCmd.Execute(null);
            for (int i = 0; i < 300 && (APPConst.IS_UPLOADIMG_FLG || page.MaxValue == 0 || page.Percent < page.MaxValue); i++)
                Thread.Sleep(100);

            Assert.False(APPConst.IS_UPLOADIMG_FLG);
            Assert.Equal(2, page.MaxValue);
            Assert.Equal(page.MaxValue, page.Percent);
            Assert.All(APPConst.MainVM.RecordList, i => Assert.Equal("100/100", i.UploadProgress));
            Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(Path.Combine(stub.Folder, "uploads", "up_a.png")));
            Assert.Equal(bytesB, File.ReadAllBytes(Path.Combine(stub.Folder, "uploads", "up_b.png")));
        }

        [Fact]
        public void Upload_ChunkTheServerRefuses_FailsThatPhoto_MissingPhotoIsLogged()
        {
            string dir = TestFiles.NewFolder();
            TestFiles.Photo(Path.Combine(dir, "refused.png"), 60, 60);
            APPConst.MainVM.RecordList.Clear();
            LoadFolder(dir);
            VM_ImgInfo img = APPConst.MainVM.RecordList[0];

            Assert.Equal("错误", APPConst.MainVM.UpLoadFile(img, 3, 3072));
            Assert.Equal("0/100 ", img.UploadProgress);
            Assert.False(File.Exists(Path.Combine(stub.Folder, "uploads", "refused.png")));

            // a photo removed after loading: the upload's error reaches the exception log
            File.Delete(img.ImgPath);
            int logged = Logged().Length;
            APPConst.MainVM.UploadCmd.Execute(null);
            for (int i = 0; i < 100 && !Logged().Substring(logged).Contains("UploadImages"); i++)
                Thread.Sleep(100);
            Assert.Contains("FileNotFoundException", Logged().Substring(logged));
        }
    }
}
