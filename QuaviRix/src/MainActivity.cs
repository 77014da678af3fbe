/*
 * Runs the launcher screen where the user types a code on the keypad, picks a Bluetooth device,
 * and presses Send. A device is picked either through the scanner activity, whose result arrives
 * in OnActivityResult, or from a dialog of bonded devices, whose choice arrives in Notify.
 * SendCode reads the device address from SettingsManager again at each send. Sending runs on a
 * worker task: it opens a DLMS association over HDLC-over-BLE, invokes the token gateway's method,
 * reads back the delivery status and the last accepted code, and posts the resulting text to the
 * UI thread. EventBus carries whether a device is chosen; this activity subscribes in OnCreate and
 * unsubscribes in OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using CosemAPI;
using CosemAPI.Structures;
using CosemDlmsUtilities;
using CosemDlmsUtilities.CosemTypes;
using DlmsAPI;
using DlmsAPI.Client;
using DlmsAPI.TransportProtocol;
using ElneLio.Communication;
using ElneLio.Communication.Bluetooth;
using ElneLio.ForAndroid.Bluetooth;
using ElneLio.ForAndroid.Communication.Bluetooth.LowEnergyService;
using QuaviRix.Dialogs;

namespace QuaviRix
{
    /// <summary>
    /// Launcher screen: the code keypad, the choice of the Bluetooth device, by scanning or
    /// among the bonded devices, and sending the code to that device's meter as a token.
    /// </summary>
    [Activity(Label = "@string/app_name", MainLauncher = true)]
    public class MainActivity : AppCompatActivity, IValuePickerDialogListener
    {
        /// <summary>
        /// Minimum number of digits, spaces removed, that SendCode accepts; a longer code is not
        /// rejected here.
        /// </summary>
        private const int CodeLength = 20;
        // The meter's low-level password for the managed client, which may enter tokens.
        private const string MeterPassword = "12345678";

        private CodeKeyboardHandler _codeKeyboardHandler;
        private BlinkingCursorTextView _codeView;
        private Button _sendButton;
        private TextView _resultView;
        private TextView _deviceView;
        /// <summary>
        /// Snapshot taken when the bonded-devices dialog opens; Notify indexes it with the dialog's
        /// selected index, so it must keep the order in which the dialog's rows were built.
        /// </summary>
        private List<BluetoothDevice> _bondedDevices;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_main);

            _codeView = FindViewById<BlinkingCursorTextView>(Resource.Id.codeView);
            _codeKeyboardHandler = new CodeKeyboardHandler(this, _codeView, _codeView);
            _resultView = FindViewById<TextView>(Resource.Id.resultView);
            _sendButton = FindViewById<Button>(Resource.Id.buttonSend);
            _sendButton.Click += (sender, e) => SendCode();

            _deviceView = FindViewById<TextView>(Resource.Id.deviceView);
            // Subscribing first lets the next line set the initial visibility through the same
            // handler; an empty stored address, the default when none is stored, hides the device
            // line.
            EventBus.VisibilityChanged += EventBus_VisibilityChanged;
            ShowDevice(SettingsManager.GetBluetoothDeviceName(), SettingsManager.GetBluetoothDeviceAddress());
            EventBus_VisibilityChanged(SettingsManager.GetBluetoothDeviceAddress() != "");

            FindViewById<Button>(Resource.Id.buttonScan).Click += (sender, e) => StartScanner(false);
            FindViewById<Button>(Resource.Id.buttonScanOldMode).Click += (sender, e) => StartScanner(true);
            FindViewById<Button>(Resource.Id.buttonBondedDevices).Click += (sender, e) => ShowBondedDevices();
        }

        protected override void OnDestroy()
        {
            // EventBus is static, so without this its event would keep referencing this destroyed
            // activity and keep calling into its views.
            EventBus.VisibilityChanged -= EventBus_VisibilityChanged;
            base.OnDestroy();
        }

        private void StartScanner(bool oldBluetoothMode)
        {
            var intent = new Intent(this, typeof(BluetoothDevicesScannerActivity));
            // Both scan buttons open the same activity and differ only in this flag; the result
            // comes back through OnActivityResult under this request code.
            intent.PutExtra(BluetoothDevicesScannerActivity.EXTRA_OLD_BLUETOOTH_MODE_ENABLED, oldBluetoothMode);
            StartActivityForResult(intent, (int)REQUEST_CODE.GET_BLUETOOTH_ADDRESS);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Only an OK result of the scanner request is used; a cancelled scan leaves the shown
            // device unchanged.
            if (requestCode == (int)REQUEST_CODE.GET_BLUETOOTH_ADDRESS && resultCode == Result.Ok)
            {
                ShowDevice(data.GetStringExtra(BluetoothDevicesScannerActivity.EXTRA_DEVICE_NAME),
                    data.GetStringExtra(BluetoothDevicesScannerActivity.EXTRA_DEVICE_ADDRESS));
            }
        }

        private void ShowBondedDevices()
        {
            _bondedDevices = BluetoothAdapter.DefaultAdapter.BondedDevices.ToList();
            // One row per device, name and address on two lines, in the same order as
            // _bondedDevices.
            var values = _bondedDevices.Select(d => d.Name + "\n" + d.Address).ToList();
            // The stored device is preselected; -1 when it is not among the bonded ones.
            int selectedIndex = _bondedDevices.FindIndex(d => d.Address == SettingsManager.GetBluetoothDeviceAddress());
            var dialog = new StringValuePickerDialogFragment(this, values, ValueType.BLUETOOTH_DEVICE, selectedIndex);
            dialog.Title = Resources.GetString(Resource.String.BondedDevices);
            dialog.Show(SupportFragmentManager, nameof(ValueType.BLUETOOTH_DEVICE));
        }

        public void Notify(ValueType valueType, ValuePickerDialogFragment dialogFragment)
        {
            // SelectedValue is null when no item was preselected or tapped.
            if (valueType != ValueType.BLUETOOTH_DEVICE || ((StringValuePickerDialogFragment)dialogFragment).SelectedValue == null)
            {
                return;
            }
            // The index refers to the snapshot taken in ShowBondedDevices, which lines up with the
            // dialog's rows.
            var device = _bondedDevices[dialogFragment.SelectedValueIndex];
            // Kept as the scanner keeps a picked device.
            SettingsManager.SetCommunicationPort("Bluetooth_LowEnergyService");
            SettingsManager.SetBluetoothDevice(device.Name, device.Address);
            ShowDevice(device.Name, device.Address);
            // This path announces the choice through EventBus, so every listening screen, this one
            // included, shows the device line.
            EventBus.ChangeVisibility(true);
        }

        private void SendCode()
        {
            // The display groups the digits by four.
            string code = _codeView.Text.Replace(" ", "");
            string address = SettingsManager.GetBluetoothDeviceAddress();
            // E.g. "1234 5678 9012 3456 7890" becomes 20 digits and passes; 19 digits show
            // CodeTooShort.
            if (code.Length < CodeLength)
            {
                _resultView.Text = Resources.GetString(Resource.String.CodeTooShort);
                return;
            }
            // An empty address is what SettingsManager returns when no device was ever stored.
            if (address == "")
            {
                _resultView.Text = Resources.GetString(Resource.String.NoDeviceChosen);
                return;
            }
            _resultView.Text = Resources.GetString(Resource.String.SendingCode);
            // The button stays disabled until the worker posts its result, so a second tap cannot
            // start another send meanwhile; EnterToken blocks on the link and must stay off the UI
            // thread.
            _sendButton.Enabled = false;
            Task.Run(() =>
            {
                string result = EnterToken(address, code);
                // Views may only be changed on the UI thread, hence the post back.
                RunOnUiThread(() =>
                {
                    _resultView.Text = result;
                    _sendButton.Enabled = true;
                });
            });
        }

        /// <summary>
        /// Enters the code at the meter's token gateway over the BLE probe and describes the token
        /// status and the last accepted code read back.
        /// </summary>
        private string EnterToken(string address, string code)
        {
            // Each send builds its own port and client, so no link state is kept between sends.
            var port = new NonPairedBluetoothCommunicationPortXamarin(
                new BluetoothCommunicationPortParameters { Address = address, MeterBaudRate = 9600, MtuSize = 247 },
                BluetoothManagerHelper.GetBluetoothManager(this));
            var parameters = new CosemProtocolParameters
            {
                Client = COSEM_CLIENT.MANAGED,
                PasswordType = PASSWORD_TYPE.LOW_LEVEL_SECURITY,
                Password = Encoding.ASCII.GetBytes(MeterPassword),
                ContexType = COSEM_CONTEXT.LN
            };
            var client = new DlmsClient(new CosemProtocol(parameters, new TransportProtocolHdlcOverBle(port, true, 1, 17)));
            try
            {
                client.Connect();
                // The inner try disconnects on every path once Connect has succeeded, early
                // returns included; a failure in Connect itself skips Disconnect and goes straight
                // to the catch blocks.
                try
                {
                    string gatewayObis = CosemObisHelper.TokenGatewayObis;
                    // This local class-115 object only encodes the method's argument and later
                    // decodes attribute 6; the gateway's OBIS code comes from CosemObisHelper.
                    CosemClass gateway = CosemClassFactory.CreateCosemClass(115, 0, new CosemObisCode(gatewayObis));
                    gateway.SetMethodValue(1, new OctetString(Encoding.ASCII.GetBytes(code)));
                    // The code goes to method 1 as an octet-string of its ASCII digits; any access
                    // result other than success ends here, with that result's name appended to
                    // CodeNotSent.
                    CosemResult entered = client.InvokeCosemMethod(gatewayObis, 115, 1, gateway.GetMethodById(1).ConvertToDLMSRepresentation());
                    if (entered.AccessResult != COSEM_DATA_ACCESS_RESULT.DATA_ACCESS_RESULT_SUCCESS)
                    {
                        return Resources.GetString(Resource.String.CodeNotSent) + " " + entered.AccessResult;
                    }
                    // Decoding into the local object lets GetAttributeValue(6) return it below as
                    // a TokenDeliveryStatus.
                    gateway.SetAttrValueFromDLMSRepresentation(6, client.ReadCosemAttribute(gatewayObis, 115, 6).MemberValue);
                    // The last accepted code is a Data object holding the record as an octet-string.
                    int offset = 1;
                    var lastCode = (OctetString)CosemDataTypesConverter.ConvertValueFromDlmsToSimpleType(
                        client.ReadCosemAttribute(CosemObisHelper.LastAcceptedCodeDescription, 1, 2).MemberValue,
                        ref offset, CosemDataTypes.Types.OCTET_STRING, typeof(OctetString));
                    // The reply has two lines: the delivery status description, then the label and
                    // the description of the last accepted code.
                    return ((TokenDeliveryStatus)gateway.GetAttributeValue(6)).GetDescription() + "\n"
                        + Resources.GetString(Resource.String.LastAcceptedCode) + " " + new TokenDescriptor(lastCode.Value).GetCodeDescription();
                }
                finally
                {
                    client.Disconnect();
                }
            }
            catch (CommunicationPortException)
            {
                // Caught before the general case so an unreachable device gets its own message;
                // any other exception gives CodeNotSent followed by the exception's message.
                return Resources.GetString(Resource.String.DeviceUnreachable);
            }
            catch (System.Exception ex)
            {
                return Resources.GetString(Resource.String.CodeNotSent) + " " + ex.Message;
            }
        }

        private void ShowDevice(string name, string address)
        {
            _deviceView.Text = name + "\n" + address;
        }

        private void EventBus_VisibilityChanged(bool visible)
        {
            // Gone rather than Invisible, so the hidden line takes no space in the layout.
            _deviceView.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
