namespace ElneLio.Communication.Exceptions
{
    // Named in a using; CommunicationPortException itself lives in ElneLio.Communication.
}
