/// <summary>
/// A DepartKodu and DepartAdi pair, both plain strings.
/// </summary>
public struct Departman   
{     
	public string DepartKodu;    
	public string DepartAdi;   
}
