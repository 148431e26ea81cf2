/// <summary>
/// Declares a static Run method whose body is empty, so calling it does nothing.
/// </summary>
class Module1
{
    static void Run()
    {
    }
}
