/// <summary>
/// Pairs a level's estimated time with its environment name; StaticValues.levelInfo holds one per
/// level.
/// </summary>
public class LevelInfo{
	public LevelInfo(int estimatedTime, string environmentName){
		this.estimatedTime = estimatedTime;
		this.environmentName = environmentName;
	}
		
	public int estimatedTime;
	
	public string environmentName;
}
