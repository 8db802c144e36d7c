public interface IActor
{
    void SendMessage(string message);
}
