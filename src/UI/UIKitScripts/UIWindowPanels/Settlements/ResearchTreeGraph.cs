/*
 * Builds a layered research graph for the shared TreeGraph base. The constructor keeps the
 * research entries whose Type is empty, PopulateNodes wraps each one in a node, and BuildEdges
 * starts at the first node with no parent id and walks the dependents recursively. When a
 * dependent sits more than one layer below the node it depends on, placeholder nodes with no
 * research data are inserted, one per skipped layer, so each edge spans exactly one layer.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ResearchTreeGraph : MF.Core.TreeGraph.TreeGraph
{
	private List<GDResearch> ResearchList;

	public ResearchTreeGraph()
	{
		ResearchList = MF.Core.GM.DB.GetAllOfType(typeof(GDResearch)).Where((GameData r) => string.IsNullOrEmpty(((GDResearch)r).Type)).Cast<GDResearch>().ToList();
	}

	protected override void PopulateNodes()
	{
		base.PopulateNodes();
		_nodes = ResearchList.Select((GDResearch r) => (MF.Core.TreeGraph.TreeNode)new ResearchTreeNode(r)).ToList();
	}

	private ResearchTreeNode FindNode(string researchId)
	{
		// Matches by research Name and returns null when no node carries that name.
		return _nodes.Where((MF.Core.TreeGraph.TreeNode node) => (node as ResearchTreeNode).ResearchData.Name == researchId).FirstOrDefault() as ResearchTreeNode;
	}

	private ResearchTreeNode FindRoot()
	{
		return _nodes.Where((MF.Core.TreeGraph.TreeNode node) => string.IsNullOrEmpty((node as ResearchTreeNode).ResearchData.ParentId())).FirstOrDefault() as ResearchTreeNode;
	}

	protected override void BuildEdges()
	{
		base.BuildEdges();
		ResearchTreeNode researchTreeNode = FindRoot();
		if (researchTreeNode == null)
		{
			// Without a parent-less node there is nowhere to start the walk, so no edges are
			// built.
			Debug.LogError(this + ":: Error Building Edges. No Root Node Found");
			return;
		}
		Debug.Log((object)("Root Node: " + researchTreeNode.ResearchData.DisplayName));
		BuildEdge(null, researchTreeNode);
	}

	private void BuildEdge(ResearchTreeNode parentNode, ResearchTreeNode node)
	{
		if (parentNode != null)
		{
			node.InEdges.Add(new MF.Core.TreeGraph.TreeEdge(parentNode, node));
		}
		// Adds an incoming edge for each listed requirement that has a node; requirements filtered
		// out by the constructor are skipped.
		foreach (GDResearch requiredResearch in node.ResearchData.RequiredResearch)
		{
			ResearchTreeNode researchTreeNode = FindNode(requiredResearch.Name);
			if (researchTreeNode != null)
			{
				MF.Core.TreeGraph.TreeEdge item = new MF.Core.TreeGraph.TreeEdge(researchTreeNode, node);
				node.InEdges.Add(item);
			}
		}
		List<GDResearch> list = ResearchList.Where((GDResearch r) => r.RequiredResearch.Contains(node.ResearchData)).ToList();
		foreach (GDResearch item2 in list)
		{
			ResearchTreeNode researchTreeNode2 = FindNode(item2.Name);
			if (researchTreeNode2 == null)
			{
				Debug.Log((object)("OutNode Not Found For: " + item2.Name));
				continue;
			}
			// A dependent that already has an edge from this node is not linked or walked a second
			// time.
			if (_edges.Where((MF.Core.TreeGraph.TreeEdge e) => e.InNode == node && e.OutNode == researchTreeNode2).Any())
			{
				continue;
			}
			// A node at depth 1 with a dependent at depth 4 runs the loop for depths 2 and 3,
			// creating two placeholders and chaining node → p2 → p3 → dependent.
			if (researchTreeNode2.Depth > node.Depth + 1)
			{
				ResearchTreeNode researchTreeNode3 = node;
				for (int i = node.Depth + 1; i < researchTreeNode2.Depth; i++)
				{
					ResearchTreeNode researchTreeNode4 = new ResearchTreeNode(null);
					researchTreeNode4.InEdges.Add(new MF.Core.TreeGraph.TreeEdge(researchTreeNode3, researchTreeNode4));
					MF.Core.TreeGraph.TreeEdge treeEdge = new MF.Core.TreeGraph.TreeEdge(researchTreeNode3, researchTreeNode4);
					researchTreeNode3.OutEdges.Add(treeEdge);
					_edges.Add(treeEdge);
					_nodes.Add(researchTreeNode4);
					researchTreeNode3 = researchTreeNode4;
				}
				MF.Core.TreeGraph.TreeEdge treeEdge2 = new MF.Core.TreeGraph.TreeEdge(researchTreeNode3, researchTreeNode2);
				_edges.Add(treeEdge2);
				researchTreeNode3.OutEdges.Add(treeEdge2);
				BuildEdge(researchTreeNode3, researchTreeNode2);
			}
			else
			{
				MF.Core.TreeGraph.TreeEdge treeEdge3 = new MF.Core.TreeGraph.TreeEdge(node, researchTreeNode2);
				_edges.Add(treeEdge3);
				node.OutEdges.Add(treeEdge3);
				BuildEdge(node, researchTreeNode2);
			}
		}
	}
}
public class ResearchTreeNode : MF.Core.TreeGraph.TreeNode
{
	public GDResearch ResearchData { get; private set; }

	public ResearchTreeNode(GDResearch research)
	{
		ResearchData = research;
	}
}
