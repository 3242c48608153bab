// 启动：做手机的那一份事，把 WebFunc 指向参数给出的服务器，在替身手机上运行 App，起始页 /MainPage.xaml。
// dotnet run --project example -- http://127.0.0.1:PORT/
using System;
using bookutility;
using WindowsPhone;

namespace WinphoneReader.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            WebFunc.ServerUrl = args[0];
            PhoneHost.Run(new App(), "/MainPage.xaml");
        }
    }
}
