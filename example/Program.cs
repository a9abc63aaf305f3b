/*
 * Runs the gate camera program's steps for one car from the command line. It reads the customer
 * record for the code and looks up the plate; for an unknown plate it builds a new-customer model
 * from the SelectFac and company settings instead. The photo path goes on the model, and the LED
 * controller at the given IP gets a welcome as both screen text and voice. The model then goes to
 * SaveMyCarAndApnsPush with a fixed car-wash camera setting, and the closing prompt keeps the
 * process alive until Enter is pressed.
 */
using System;
using VzClientSDKDemo;
using VzClientSDKDemo.Untils;

namespace Example
{
    /// <summary>
    /// Does the gate camera program's part for one car at a wash lane:
    /// Example.exe &lt;customer code&gt; &lt;plate&gt; &lt;photo.jpg&gt; &lt;LED ip&gt;
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
            // Fewer than four arguments only prints the usage; a fifth or later argument is
            // ignored.
            if (args.Length < 4)
            {
                Console.WriteLine("Example.exe <customer code> <plate> <photo.jpg> <LED ip>");
                return;
            }
            GYUntil until = new GYUntil();
            // databaseStr returns object, so this cast throws InvalidCastException if the result
            // is some other type.
            GYUntil.UserModel user = (GYUntil.UserModel)until.databaseStr(args[0]);
            Console.WriteLine("company: {0}, database: {1}", user.company, user.khsjkm);

            FYPlateCarSearchModel model = until.FYHardPlateResult(args[1]);
            if (model == null)
            {
                // An unknown plate: the camera program builds the model itself.
                model = new FYPlateCarSearchModel
                {
                    CarNumber = args[1], NowTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), IsNewUser = "1",
                    FacID = ConfigHelper.GetAppConfig("SelectFac"), FromCompany = ConfigHelper.GetAppConfig("company"),
                    CarMode = "", CarUserName = "", LogMoel = "", CarContentName = "", SA = "", UserManger = "",
                    WeChatUser = "", HistoryQue = "", MeansCompletepercentage = "", WorkNumber = "", CarId = "",
                };
            }
            // Set after the branch so that both looked-up and newly built models carry the photo
            // file.
            model.Path = args[2];
            Console.WriteLine("plate: {0}, work number: {1}, zt: {2}, new customer: {3}, open issue: {4}",
                model.CarNumber, model.WorkNumber, model.Zt, model.IsNewUser, model.HistoryQue);

            // Screen text and voice get the same string: the plate followed by the greeting.
            GYUntil.SendTextAndSound(args[3], model.CarNumber + " 欢迎光临", model.CarNumber + " 欢迎光临", "both");
            GYCameraTypeModel camera = new GYCameraTypeModel { RepairType = "洗车", Ywy = "赵顾问", SyDq = "" };
            GYUntil.SaveMyCarAndApnsPush(model, camera, true);

            Console.WriteLine("Press Enter when the background work has finished.");
            Console.ReadLine();
        }
    }
}
