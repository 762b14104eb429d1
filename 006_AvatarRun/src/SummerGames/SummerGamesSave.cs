#region Using Statements

using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Calvovio;
using Calvovio.EvSettings;
using Calvovio.EvGameState.EvGameScreens;
#if XBOX360 || WINDOWS || NETFX_CORE
using Calvovio.Source.Storage;
#endif

#endregion

namespace SummerGames
{
    public class SummerGamesSave:EvSettings
    {
		public float[] m_event_records;

		public SummerGamesSave()
            : base()
        {
			m_event_records = new float[3];
			m_event_records[0] = 9.58f;
			m_event_records[1] = 19.19f;
			m_event_records[2] = 43.18f;
        }

#if WINDOWS || XBOX360

        public static void SaveData(SummerGamesSave a_save)
        {
            try
            {
                if (EvEngine.StorageDevice != null)
                {
                    if (EvEngine.StorageDevice.IsConnected)
                    {
                        if (Gamer.SignedInGamers.Count > 0)
                        {
                            StorageContainer container = EvEngine.StorageDevice.OpenContainer(EvEngine.GameTitle);
                            string filename = Path.Combine(container.Path, "AvatarRun.xml");
                            a_save.Save(filename, typeof(SummerGamesSave));
                            container.Dispose();
                        }
                    }
                }
            }
            catch
            {
                System.Diagnostics.Debug.WriteLine("Save data failed");
            }
        }

        #region Loading Settings

        /// <summary>
        /// Asks for a storage device and loads the saved records from it
        /// </summary>
        /// <param name="a_do_not_save">skip the device selection and loading</param>
        public void LoadData(bool a_do_not_save)
        {
            if (!a_do_not_save)
            {
                try
                {
                    if (!Guide.IsVisible)
                    {
                        IAsyncResult result = null;
                        object state = "GetDevice for Player One";
                        result = Guide.BeginShowStorageDeviceSelector(EvEngine.DefaultPlayerIndex, GetDevice, state);
                    }
                    else
                    {
                        EvSplashScreen.PlayerSavesLoaded = true;
                    }
				}
				catch
				{
					EvSplashScreen.PlayerSavesLoaded = true;
				}
            }
            else
            {
                EvSplashScreen.PlayerSavesLoaded = true;
            }
        }
        public void GetDevice(IAsyncResult result)
        {
            try
            {
				EvEngine.StorageDevice = Guide.EndShowStorageDeviceSelector(result);

                if (EvEngine.StorageDevice != null)
                {
                    if (EvEngine.StorageDevice.IsConnected)
                    {
                        if (Gamer.SignedInGamers.Count > 0)
                        {
                            StorageContainer container = EvEngine.StorageDevice.OpenContainer(EvEngine.GameTitle);
                            string filename = Path.Combine(container.Path, "AvatarRun.xml");

                            if (File.Exists(filename))
                            {
                                SummerGames.m_saves = (SummerGamesSave)SummerGamesSave.Load(filename, typeof(SummerGamesSave));
                            }
                            else
                            {
								m_event_records[0] = 9.58f;
								m_event_records[1] = 19.19f;
								m_event_records[2] = 43.18f;

								EvSplashScreen.PlayerSavesLoaded = true;
							
                                System.Diagnostics.Debug.WriteLine("File not found");
                            }

							container.Dispose();
							EvSplashScreen.PlayerSavesLoaded = true;
						}
						else
						{
							EvSplashScreen.PlayerSavesLoaded = true;
						}
                    }
                    else
                    {
						EvSplashScreen.PlayerSavesLoaded = true;
                    }
                }
                else
                {
                    m_event_records[0] = 9.58f;
                    m_event_records[1] = 19.19f;
                    m_event_records[2] = 43.18f;
                    EvSplashScreen.PlayerSavesLoaded = true;
                }
            }
            catch (Exception)
            {
				EvSplashScreen.PlayerSavesLoaded = true;
            }
        }
        #endregion		
#endif
    }
}
