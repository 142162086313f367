using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class Scratch
{
	ITestOutputHelper o;
	public Scratch(ITestOutputHelper o) { this.o = o; }

	[Fact]
	public void Debug1()
	{
		Player p = new Player(2);
		p.NewGame();
		p.WaitForTurn();
		o.WriteLine("cur " + CreatureMgr.i.GetCurrentCreature() + " acting " + p.Hero.acting + " tile " + p.Hero.parentTile.position.x + "," + p.Hero.parentTile.position.y + " mouseOverGUI " + GameMgr.i.mouseOverGUI);
		p.Place(p.Hero, p.At(0, 2));
		p.Point(p.At(4, 2));
		o.WriteLine("mouse " + Input.mousePosition + " target " + p.At(4,2).worldPos + " type " + p.At(4,2).type);
		p.Do("wait 0.1");
		o.WriteLine("mouseOverGUI " + GameMgr.i.mouseOverGUI + " picking " + CardMgr.i.isPicking + " rot " + GameMgr.i.camIsRotating);
		var f = typeof(CreatureMgr).GetField("currentPath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		Tile[] path = (Tile[])f.GetValue(CreatureMgr.i);
		o.WriteLine("path " + (path == null ? "null" : path.Length.ToString()));
		var ft = typeof(CreatureMgr).GetField("focusedTile", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		Tile ftile = (Tile)ft.GetValue(CreatureMgr.i);
		o.WriteLine("focused " + (ftile == null ? "null" : ftile.position.x + "," + ftile.position.y));
		Ray r = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		o.WriteLine("hit " + Physics.Raycast(r, out hit, 500, CardMgr.i.cardLayer) + " " + hit.triangleIndex + " " + hit.point + " " + hit.collider);
		o.WriteLine("cardLayer " + CardMgr.i.cardLayer + " layer " + CardMgr.i.cards[new Position(0,0)].gameObject.layer + " creatureLayer " + CreatureMgr.i.creatureLayer + " lvl " + LayerMask.NameToLayer("Level"));
		foreach (var x in Object.FindObjectsOfType(typeof(MeshRenderer))) o.WriteLine("mr " + x.name);
	}
}
