/*
 * Declares the name, port and running-state queries a web server answers.
 */
namespace BRADEZO.Interfaces
{
    public interface IWebServer
    {
        string GetName();
        int GetPort();
        bool IsRunning();
    }
}
