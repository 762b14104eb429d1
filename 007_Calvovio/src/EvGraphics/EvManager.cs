/*
 * Holds an ordered list of drawable components and drives them as one game component: Initialize,
 * Update and the split-screen Draw forward to every item in the order they were added. Items added
 * before Initialize are initialized there; items added afterwards are initialized at once in Add,
 * so each added item is initialized once either way. Both removal methods dispose the items they
 * take out.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Calvovio.EvGameEntity.EvAvatar;
using EvSharedStruct;

namespace Calvovio.EvGraphics
{
  public class EvManager<T> : DrawableGameComponent
    where T:DrawableGameComponent,IEvDrawableComponent
  {
    EvEngine m_engine;
    bool m_is_init = false;
    /// <summary>
    /// On an empty list this returns null; otherwise it indexes the list directly, so an index
    /// outside 0..Count-1 throws as List indexing does.
    /// </summary>
    public T this[int an_index]
    {
      get
      {
        if (m_item_list.Count > 0)
          return m_item_list[an_index];
        else
          return null;
      }
    }
    List<T> m_item_list = new List<T>();

    public EvManager(EvEngine an_engine)
      : base(an_engine.Game)
    {
      m_engine = an_engine;
    }
    public void Add(T an_item)
    {
      m_item_list.Add(an_item);
      // Initialize's loop does not run again, so an item added later is initialized here.
      if (m_is_init == true)
      {
        an_item.Initialize();
      }
    }
    public override void Initialize()
    {
      foreach (T l_item in m_item_list)
      {
        l_item.Initialize();
      }

      m_is_init = true;

      base.Initialize();
    }

    internal void RemoveAll()
    {
      foreach (T l_item in m_item_list)
      {
        if (l_item != null)
        {
          l_item.Dispose();
        }
      }

      m_item_list.Clear();
    }

    public override void Update(GameTime a_game_time)
    {
      foreach (T l_item in m_item_list)
      {
        l_item.Update(a_game_time);
      }
      base.Update(a_game_time);
    }
    public void Draw(GameTime a_game_time, int a_split_screen_index)
    {
      foreach (T l_item in m_item_list)
      {
        l_item.Draw(a_game_time, a_split_screen_index);
      }
      base.Draw(a_game_time);
    }

    public void DrawAvatarShadow(GameTime a_game_time, int a_split_screen_index)
    {
      foreach (T l_item in m_item_list)
      {
        // Items that are not EvAvatar are skipped, so only avatars draw planar shadows.
        EvAvatar l_avatar = l_item as EvAvatar;

        if (l_avatar != null)
        {
          l_avatar.DrawPlanarShadows(a_game_time, a_split_screen_index);
        }
      }

      base.Draw(a_game_time);
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }

    public int Count
    {
      get
      {
        return m_item_list.Count;
      }
    }

    /// <summary>
    /// Builds a new list of every item that is not the same object as the argument, disposing each
    /// match. Any duplicates of that object are all removed and disposed, and an item not in the
    /// list leaves it unchanged.
    /// </summary>
    internal void Remove( IEvEditable an_item_to_delete)
    {
      List<T> t_new_list = new List<T>();

      foreach (T l_item in m_item_list)
      {
        if (l_item != an_item_to_delete)
        {
          t_new_list.Add(l_item);
        }
        else {
          if (l_item != null)
          {
            l_item.Dispose();
          }
        }
      }
      m_item_list = t_new_list;
    }
  }
}
