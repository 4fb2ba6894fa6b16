/// <summary>
/// KDVOran is held as a string, not a number, beside the code and name.
/// </summary>
public struct GelirGrup   
{     
	public string GGKodu;    
	public string GGAdi;    
	public string KDVOran;  
}
