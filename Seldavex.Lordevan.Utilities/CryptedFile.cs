namespace Seldavex.Lordevan.Utilities
{
	using System;
	using System.Globalization;
	using System.IO;
	using ICSharpCode.SharpZipLib.Zip;


	/// <summary>
	/// Razred za datoteku šifriranu ICSharpCode.SharpZipLib.Zip.ZipOutputStream-om.
	/// </summary>
	public class CryptedFile : IFile
	{
		private readonly string fileName;


		/// <summary>
		/// Konstruktor koji postavlja parametar fileName.
		/// </summary>
		/// <param name="fileName">ime datoteke</param>
		public CryptedFile(string fileName)
		{
			this.fileName = fileName;
		}


		/// <summary>
		/// Zapisuje zadano polje bajtova u datoteku.
		/// </summary>
		/// <param name="bytes">polje bajtova za snimiti u datoteku</param>
		public void Save(byte[] bytes)
		{
			// provjera postojanja fizičke datoteke (u slučaju da postoji, tu istu datoteku prepíšemo)

			if (System.IO.File.Exists(this.fileName))
			{
				System.IO.File.Delete(this.fileName);
			}


			// određivanje trenutnog trenutka (UTC)

			DateTime dateTime = DateTime.UtcNow;


			// ostvarivanje objekta tipa ZipOutputStream za trenutnu datoteku (this.fileName) i započinjanje snimanja datoteke

			using (ZipOutputStream zipOutputStream = new ZipOutputStream(System.IO.File.Create(this.fileName)))
			{

				// kompresija "visokog" nivoa (od 1 do 9)

				zipOutputStream.SetLevel(9);


				// za šifranje datoteke postavljamo zipOutputStream.Password pomoću trenutnog trenutka

				zipOutputStream.Password = CryptedFile.GetPassword(dateTime);


				// ostvarivanje objekta tipa ZipEntry u kojemu zadajemo:
				//    1. naziv unutar datoteke koji će "nositi" polje bajtova (Content.bin)
				//    2. datum/vrijeme snimanja (UTC)

				ZipEntry zipEntry = new ZipEntry("Content.bin")
				{
					DateTime = dateTime
				};


				// vezujemo objekt tipa ZipEntry s objektom tipa ZipOutputStream i
				// snimamo sve što su informacije o polju bajtova

				zipOutputStream.PutNextEntry(zipEntry);


				// ZipOutputStream je System.IO.Stream pa polje bajtova snimamo metodom Write

				zipOutputStream.Write(bytes, 0, bytes.Length);


				// po snimanju svih vrijednosti polja bajtova čistimo međuspremnik
				// i zatvaramo objekt tipa ZipOutputStream

				zipOutputStream.Finish();
				zipOutputStream.Close();
			}
		}


		/// <summary>
		/// Učitava sadržaj iz datoteke.
		/// </summary>
		/// <returns>Učitani sadržaj iz datoteke.</returns>
		public byte[] Load()
		{
			try
			{
				// otvaramo datoteku

				using (FileStream fileStream = new FileStream(this.fileName, FileMode.Open))
				{

					// otvaramo objekt tipa ZipFile u kojemu predajemo sve informacije iz prethodno otvorene datoteke fileStream

					using (ZipFile zipFile = new ZipFile(fileStream))
					{

						// naša datoteka je kreirana tako da sadržava samo jednu cjelinu Content.bin pri čem nemamo direktorija - direktno
						// pristupamo prvoj cjelini i iz njenog dateTime-a (s kojim smo šifrirali datoteku) postavljamo
						// zipFile.Password prije nego nastavimo čitanje iz datoteke

						ZipEntry zipEntry = zipFile[0];
						zipFile.Password = CryptedFile.GetPassword(zipEntry.DateTime);


						// otvaramo objekt tipa System.IO.MemoryStream da bi snimili sve bajte iz datoteke

						using (MemoryStream memoryStream = new MemoryStream())
						{
							// stvaranje System.IO.Stream-a iz trenutnog Zip Zapisa (zipFile.GetInputStream(zipEntry)). Metoda CopyTo
							// vrši kopiranje bajtova u argument funkcije (memoryStream)
							zipFile.GetInputStream(zipEntry).CopyTo(memoryStream);
							return memoryStream.ToArray();
						}
					}
				}
			}
			catch
			{
				return null;
			}
		}


		private static string GetPassword(DateTime dateTime)
		{
			return dateTime.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture);
		}
	}
}
