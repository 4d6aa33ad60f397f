/// <summary>
/// Holds a server's name and map, which are fixed when the object is built, and a time value that
/// can be updated later through SetTime.
/// </summary>
public class ServerData  {

	private string name;
    private string map;
    private float time;

    public ServerData(string name, string map, float time)
    {
        this.name = name;
        this.map = map;
        this.time = time;
    }

    public string GetName()
    {
        return name;
    }

    public string GetMap()
    {
        return map;
    }

    public float GetTime()
    {
        return time;
    }

    public void SetTime(float time)
    {
        this.time = time;
    }
}
