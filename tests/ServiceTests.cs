using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using Sydevia.Devices.Common;
using Sydevia.Devices.CrossBoardLib;
using Sydevia.Devices.ReleModuleLib;
using Sydevia.Devices.ShareCOMAccessService;
using Xunit;

namespace Sydevia.Tests
{
    /// <summary>
    /// ShareCOMAccessService started as the README starts it, under mono-service in a working
    /// folder of its own, answered through a WCF client on the address of its configuration.
    /// </summary>
    public sealed class Service : IDisposable
    {
        public readonly string Folder = StandIn.NewFolder();
        public readonly Process Process;
        public readonly ICOMAccess Client;
        /// <summary>
        /// Path of the mono-service lock file, which Dispose reads back as a process id.
        /// </summary>
        private readonly string _lock;

        public Service()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ShareCOMAccessService.exe");
            _lock = Path.Combine(Folder, "service.lock");
            // --no-daemon keeps mono-service in the foreground, so Process stays the running
            // service and HasExited follows it.
            Process = Process.Start(new ProcessStartInfo("mono-service", "--no-daemon -l:" + _lock + " -d:" + Folder + " " + exe) { UseShellExecute = false });
            // The address comes from the service's own config file, which must hold exactly one
            // endpoint element or Single throws.
            Uri address = new Uri(XDocument.Load(exe + ".config").Descendants("endpoint").Single().Attribute("address").Value);
            Client = new ChannelFactory<ICOMAccess>(new BasicHttpBinding(), new EndpointAddress(address)).CreateChannel();
            // Polls up to 100 times, 100 ms apart, for about ten seconds; if the port never opens,
            // the constructor still returns without error.
            for (int i = 0; i < 100 && !Answers(address.Port); i++)
            {
                Thread.Sleep(100);
            }
        }

        public static bool Answers(int port)
        {
            try
            {
                // A plain TCP connect that succeeds is taken as the service listening; the
                // connection is closed at once.
                new TcpClient("localhost", port).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            // Skipped once the service has exited, so a second Dispose, as in
            // ServiceStartsAndStops, does nothing.
            if (!Process.HasExited)
            {
                // The lock file's content is parsed as the process id given to StandIn.Stop; up to
                // ten seconds are then allowed for the exit.
                StandIn.Stop(int.Parse(File.ReadAllText(_lock).Trim()));
                Process.WaitForExit(10000);
            }
        }
    }

    /// <summary>
    /// Boards 1 and 2 registered on COM3, relay module 5 registered on COM4, board 6 on COM3
    /// not registered.
    /// </summary>
    public sealed class ServiceWithBoards : IDisposable
    {
        private readonly StandIn[] _buses;
        public readonly Service Service;

        public ServiceWithBoards()
        {
            // The service first: it points this process's registry at the folder the service reads.
            Service = new Service();
            // Boards 1 and 2 and relay module 5 are saved. Board 6 gets a bus below but no entry,
            // so ConnectWithSavingListsTheBoard can add it.
            new DrvCrossBoard(Params(3, 1)).SaveCurrentSettings();
            new DrvCrossBoard(Params(3, 2)).SaveCurrentSettings();
            new DrvReleModule(Params(4, 5)).SaveCurrentSettings();
            // The buses are created in the service's folder after the service is started.
            _buses = new[] { new StandIn(Service.Folder, 3, "1", "2", "6"), new StandIn(Service.Folder, 4, "5/Rele_8") };
        }

        public static DeviceConnectionParams Params(int port, byte address)
        {
            return new DeviceConnectionParams(port, DrvCrossBoard.DefaultBaudRate, address);
        }

        public void Dispose()
        {
            // Stops the service before closing its buses and removing the entries saved in the
            // constructor.
            Service.Dispose();
            foreach (StandIn bus in _buses)
            {
                bus.Dispose();
            }
            new DrvCrossBoard(Params(3, 1)).DeleteCurrentSettings();
            new DrvCrossBoard(Params(3, 2)).DeleteCurrentSettings();
            new DrvReleModule(Params(4, 5)).DeleteCurrentSettings();
        }
    }

    /// <summary>
    /// xUnit creates the fixture once for the class, so all these tests share one running service
    /// and its boards.
    /// </summary>
    public class ServiceTests : IClassFixture<ServiceWithBoards>
    {
        private readonly ICOMAccess _client;

        public ServiceTests(ServiceWithBoards fixture)
        {
            _client = fixture.Service.Client;
        }

        private static SerializedObject[] Args(params object[] values)
        {
            // DoDeviceOperation takes its arguments in this wrapped form.
            return values.Select(v => new SerializedObject(v)).ToArray();
        }

        [Fact]
        public void RegisteredDevicesAreListedByType()
        {
            Guid[] boards = _client.GetRegisteredDevices(DType.CROSSBOARD);
            Guid[] modules = _client.GetRegisteredDevices(DType.RELEMODULE);
            // Connect with false returns the same Guid the list already holds for a registered
            // board, so the Contains checks below link the two.
            Guid first = _client.Connect(DType.CROSSBOARD, ServiceWithBoards.Params(3, 1), false);
            Guid second = _client.Connect(DType.CROSSBOARD, ServiceWithBoards.Params(3, 2), false);
            Assert.NotEqual(first, second);
            Assert.Contains(first, boards);
            Assert.Contains(second, boards);
            // Exactly one relay module is listed, and its Guid equals the one Connect returns for
            // it.
            Assert.Equal(new[] { _client.Connect(DType.RELEMODULE, ServiceWithBoards.Params(4, 5), false) }, modules);
            // Listing again gives the same Guids in the same order.
            Assert.Equal(boards, _client.GetRegisteredDevices(DType.CROSSBOARD));
            // The operation is chosen by name, and null passes no arguments.
            Assert.True((bool)_client.DoDeviceOperation(modules[0], "Test", null).Ret_Value);
        }

        [Fact]
        public void ConnectWithSavingListsTheBoard()
        {
            // Passing true saves board 6, which had no entry before, so it joins the list.
            Guid board = _client.Connect(DType.CROSSBOARD, ServiceWithBoards.Params(3, 6), true);
            Assert.Contains(board, _client.GetRegisteredDevices(DType.CROSSBOARD));
            // A second Connect to the same board returns the same Guid.
            Assert.Equal(board, _client.Connect(DType.CROSSBOARD, ServiceWithBoards.Params(3, 6), false));
            Assert.True((bool)_client.DoDeviceOperation(board, "Test", null).Ret_Value);
        }

        [Fact]
        public void TestConnectionFindsOnlyABoardThatAnswers()
        {
            Assert.True(_client.TestConnection(DType.CROSSBOARD, ServiceWithBoards.Params(3, 2)));
            // Address 9 has no board on COM3 and port 8 has no bus, so both give false rather than
            // a fault.
            Assert.False(_client.TestConnection(DType.CROSSBOARD, ServiceWithBoards.Params(3, 9)));
            Assert.False(_client.TestConnection(DType.CROSSBOARD, ServiceWithBoards.Params(8, 1)));
            Assert.True(_client.TestConnection(DType.RELEMODULE, ServiceWithBoards.Params(4, 5)));
        }

        [Fact]
        public void DriverOperationsAreAnsweredWithTheirResults()
        {
            Guid board = _client.Connect(DType.CROSSBOARD, ServiceWithBoards.Params(3, 1), false);
            // Besides the return value, the result carries the hex text of the frames sent and
            // received.
            OperationResult state = _client.DoDeviceOperation(board, "GetCrossBoardState", null);
            Assert.True(state.isSuccess);
            Assert.Equal(CrossBoardState.StateType.ON, ((CrossBoardState)state.Ret_Value).StateTypeValue);
            // The checksum is the XOR of the bytes before it: B5^01^76^07^00^00 = C5.
            Assert.Equal("B5 01 76 07 00 00 C5 ", state.Sent);
            // The answer's fourth byte, 0x11 or 17, is the length of a state frame.
            Assert.StartsWith("B5 01 76 11 00 00 0A", state.Received);

            Assert.Equal(5, ((DataTable)_client.DoDeviceOperation(board, "GetCrossBoardTable", Args((byte)1)).Ret_Value).Columns.Count);
            // Field 3 is written as an int and comes back as a uint, the same as a direct driver
            // read.
            Assert.True(_client.DoDeviceOperation(board, "WriteTableField", Args((byte)1, (short)0, (byte)3, 4321)).isSuccess);
            Assert.Equal(4321u, _client.DoDeviceOperation(board, "ReadTableField", Args((byte)1, (short)0, (byte)3)).Ret_Value);

            // The board's error code 3 for a missing field reaches the client with a description.
            OperationResult missing = _client.DoDeviceOperation(board, "ReadTableField", Args((byte)1, (short)0, (byte)9));
            Assert.False(missing.isSuccess);
            Assert.Null(missing.Ret_Value);
            Assert.Equal(3, missing.ErrorCode);
            Assert.NotEmpty(missing.ErrorDescription);

            Assert.True(_client.DoDeviceOperation(board, "PressPCButton", Args(PCButton.REBOOT)).isSuccess);
            // An argument the operation cannot take makes the service throw a fault with
            // ExceptionDetail instead of returning a failed result.
            Assert.Throws<FaultException<ExceptionDetail>>(() => _client.DoDeviceOperation(board, "ReadTableField", Args(new Version(1, 2))));
            // LastResult still reports the successful button press after the fault.
            Assert.True((bool)_client.DoDeviceOperation(board, "LastResult", null).Ret_Value);
        }

        [Fact]
        public void AnOperationFallsBackToAPropertyAndAnUnknownOneFails()
        {
            Guid board = _client.Connect(DType.CROSSBOARD, ServiceWithBoards.Params(3, 2), false);
            // A name that matches no operation is read as a property of the driver, giving
            // BaudRate and ComPort.
            Assert.Equal(DrvCrossBoard.DefaultBaudRate, _client.DoDeviceOperation(board, "BaudRate", null).Ret_Value);
            Assert.Equal(3, _client.DoDeviceOperation(board, "ComPort", null).Ret_Value);
            // A name that matches neither an operation nor a property gives a failed result, not a
            // fault.
            OperationResult unknown = _client.DoDeviceOperation(board, "NoSuchOperation", null);
            Assert.False(unknown.isSuccess);
            Assert.Null(unknown.Ret_Value);
            // A Guid the service never issued ends in a fault.
            Assert.Throws<FaultException<ExceptionDetail>>(() => _client.DoDeviceOperation(Guid.NewGuid(), "LastResult", null));
        }
    }

    public class ServiceStartTests
    {
        [Fact]
        public void ServiceStartsAndStops()
        {
            // A service of its own, with no boards saved and no buses.
            using (Service service = new Service())
            {
                Assert.NotNull(service.Client.GetRegisteredDevices(DType.RELEMODULE));
                // Connecting to a port that has no bus does not throw; the service is then stopped
                // with that connection made.
                service.Client.Connect(DType.CROSSBOARD, ServiceWithBoards.Params(9, 1), false);
                // Disposed inside the using so the checks can run after the stop; the using's own
                // Dispose then finds the process gone.
                service.Dispose();
                Assert.True(service.Process.HasExited);
                // After the stop the endpoint no longer answers.
                Assert.Throws<EndpointNotFoundException>(() => service.Client.GetRegisteredDevices(DType.RELEMODULE));
            }
        }

        [Fact]
        public void InstallUtilInstallsAndUninstalls()
        {
            // Runs installutil once without options to install and once with /u to uninstall, in
            // the output folder that holds the executable.
            foreach (string arguments in new[] { "", "/u " })
            {
                ProcessStartInfo start = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe " + arguments + "ShareCOMAccessService.exe");
                start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                Process process = Process.Start(start);
                // The output is read to the end before WaitForExit, so a full pipe cannot hold up
                // the child process.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                // The install and uninstall hooks each write their own name to the output.
                Assert.Contains(arguments == "" ? "OnAfterInstall" : "OnAfterUninstall", output);
            }
        }
    }
}
