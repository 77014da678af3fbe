// NonPairedBluetoothCommunicationPortXamarin imports this namespace; nothing in it is used.
namespace ElneLio.ForAndroid.Communication.ComponentModel
{
}
