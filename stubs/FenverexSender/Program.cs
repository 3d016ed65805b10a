// Stand-in for the FENVEREX scoreboard program, which does not run here: it reads one FenverexInfo as JSON,
// stamps its update times with the present moment as the scoreboard program does when it reads the board,
// and sends it to SLGetFENVEREXInfo with SetFENVEREXParams over net.tcp.
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using SLGetFENVEREXInfoNS;

namespace FenverexSender
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            FenverexInfo fenverexInfo;
            using (FileStream stream = File.OpenRead(args[0]))
            {
                fenverexInfo = (FenverexInfo)new DataContractJsonSerializer(typeof(FenverexInfo)).ReadObject(stream);
            }

            DateTime now = DateTime.Now;
            fenverexInfo.LastUpdateTime = now;
            fenverexInfo.BackTimerLastUpdateTime = now;
            fenverexInfo.AdditionTimeLastUpdateTime = now;
            foreach (TimeInfo time in fenverexInfo.Times ?? new TimeInfo[0])
            {
                time.LastUpdateTime = now;
            }

            NetTcpBinding binding = new NetTcpBinding();
            binding.Security.Mode = SecurityMode.None;
            string address = args.Length > 1 ? args[1] : "net.tcp://localhost:41041";
            ChannelFactory<ISLGetFENVEREXInfoService> factory = new ChannelFactory<ISLGetFENVEREXInfoService>(binding, address);
            factory.CreateChannel().SetFENVEREXParams(fenverexInfo);
            factory.Close();
            Console.WriteLine($"Sent {args[0]} to {address}");
        }
    }
}
