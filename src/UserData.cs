/// <summary>
/// A user from the server's users_list (MainManager.ReadAllIds). GetUser gives new UserData(-1)
/// when the id is unknown, so an id of -1 means "not found".
/// </summary>
public class UserData
{
    public int id;
    public string login;
    public string strAvaPath;

    public UserData()
    {
    }

    public UserData(int id)
    {
        this.id = id;
    }
}
