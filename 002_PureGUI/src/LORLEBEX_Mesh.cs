/*
 * Builds and updates one Unity Mesh from a text field's render list, using four vertices and two
 * triangles per character quad. With shadow or outline enabled, each character also gets one
 * shadow copy and four outline copies, placed ahead of the main text in the buffers. FillMesh
 * rebuilds positions, UVs, colours and indices. UpdateUVMeshOnly replaces only the UVs, so it
 * needs the same character count and layer flags as the last FillMesh.
 */
using UnityEngine;
using System.Collections.Generic;

public class LORLEBEX_Mesh
{
    /// <summary>
    /// Created once per instance and reused; every fill clears it and uploads fresh data.
    /// </summary>
    private Mesh m_mesh;
    // векторы для построения меша
    private Vector3[] m_vertices;
    private Vector2[] m_uv;
    private Color[] m_colors;

    // должен быть в три раза длиннее vertices, т.е. для каждого vertices  3 точки причем по часовой стрелке
    private int[] m_triangles;

    private int m_vertexCount = 0;  // max vertex count to render 
    /// <summary>
    /// Quads written per character: 1 for plain text, 2 with shadow, 5 with outline, 6 with both.
    /// </summary>
    private int m_meshQuadPerCharMultipler = 1;

    public LORLEBEX_Mesh()
    {
        m_mesh = new Mesh();
        m_mesh.name = "lorlebex_mesh";
    }

    public Mesh GetUnityMesh()
    {
        return m_mesh;
    }

    public int GetVertexCount()
    {
        return m_vertexCount;
    }

    public void FillMesh(LORLEBEX_Text in_text)
    {
        bool isItShadow = in_text.EnableShadow;
        bool isItOutline = in_text.EnableOutline;

        // Starts from the main text layer; shadow adds one layer and outline adds four, one for
        // each direction.
        m_meshQuadPerCharMultipler = 1;// základní
        if (isItShadow)
        {
            m_meshQuadPerCharMultipler += 1;
        }
        if (isItOutline)
        {
            m_meshQuadPerCharMultipler += 4;
        }

        List<lorlebex_CharSetupType> list = in_text.GetCharSetupForRenderList();
        int renderReadyCharCount = list.Count;

        // without control symbol
        int fontCount = renderReadyCharCount * m_meshQuadPerCharMultipler;
        int vertexPerCharCount = renderReadyCharCount * 4;// 4 vertex per рисуемый символ
        int trianglePerCharCount = renderReadyCharCount * 6;// 6 треугольников по 3 индекса на один четырех угольный квадрат символа
        // Example: 3 characters with shadow and outline give multiplier 6, 12 vertices per layer,
        // 72 vertices and 108 triangle indices.
        int vertexCount = vertexPerCharCount * m_meshQuadPerCharMultipler;// умножаем все для создания теней и обводки .
        m_vertexCount = vertexCount;
        int triangleCount = trianglePerCharCount * m_meshQuadPerCharMultipler;

        // The main text goes into the last layer; with 3 characters and multiplier 6 it starts at
        // vertex 60, leaving 0 to 59 for shadow and outlines.
        int meshOffsetIndex = vertexPerCharCount * (m_meshQuadPerCharMultipler -1);// сдвиг записи данных в буфер чтобы учесть len тени и обводки данные будут переписана на не основной текст

        m_vertices = new Vector3[vertexCount];
        m_uv = new Vector2[vertexCount];
        m_colors = new Color[vertexCount];
        m_triangles = new int[triangleCount];

        Vector2 offset = new Vector2();
        Vector2 resultPos = new Vector2();
        Vector2 glyphSize = new Vector2();

        int vertexIndex = meshOffsetIndex;
		for (int i = 0; i < renderReadyCharCount; i++)
        {
            // base
            lorlebex_CharSetupType sym = list[i];
            LORLEBEX_Glyph glyph = sym.glyphPtr;
            CharacterInfo charInfo = glyph.info;
            offset.x = charInfo.vert.x;     //глифа
            offset.y = charInfo.vert.y;

            // The quad origin is the glyph's own vert offset plus the layout offset set by the
            // text field.
            offset += sym.offsetXY;

            glyphSize.x = charInfo.vert.width;
            glyphSize.y = charInfo.vert.height;

            // For visible glyphs the height is negative, so resultPos.y lies below offset.y.
            resultPos = offset + glyphSize;

            // Corner order is (max x, far y), (min x, far y), (min x, origin y), (max x, origin
            // y); the index pattern below and the bottom and top colour pairs both depend on it.
            m_vertices[vertexIndex] = new Vector3(resultPos.x, resultPos.y, 0);
            m_vertices[vertexIndex + 1] = new Vector3(offset.x, resultPos.y, 0);
            m_vertices[vertexIndex + 2] = new Vector3(offset.x, offset.y, 0);
            m_vertices[vertexIndex + 3] = new Vector3(resultPos.x, offset.y, 0);

			// A flipped glyph gets the same UV rectangle assigned to the corners in a rotated
			// order, matching how Unity stores flipped characters in the font texture.
			if( glyph.info.flipped )
			{
        		// Добавляем вершину текстуры 
        		m_uv[vertexIndex] = new Vector2(charInfo.uv.x, charInfo.uv.y + charInfo.uv.height);
        		m_uv[vertexIndex+1] = new Vector2(charInfo.uv.x, charInfo.uv.y);
        		m_uv[vertexIndex+2] = new Vector2(charInfo.uv.x + charInfo.uv.width, charInfo.uv.y);
        		m_uv[vertexIndex+3] = new Vector2(charInfo.uv.x + charInfo.uv.width, charInfo.uv.y + charInfo.uv.height);
			}
			else
			{
        		// Добавляем вершину текстуры 
        		m_uv[vertexIndex] = new Vector2(charInfo.uv.x + charInfo.uv.width, charInfo.uv.y);
        		m_uv[vertexIndex+1] = new Vector2(charInfo.uv.x, charInfo.uv.y);
        		m_uv[vertexIndex+2] = new Vector2(charInfo.uv.x, charInfo.uv.y + charInfo.uv.height);
        		m_uv[vertexIndex+3] = new Vector2(charInfo.uv.x + charInfo.uv.width, charInfo.uv.y + charInfo.uv.height);
			}


            vertexIndex += 4;
        }

        // выполняем копирование текста чтобы сначала нарисовать тень потом обводку и потом весь остальной текст
        int copyFromIndex = vertexIndex - vertexPerCharCount;
        int copyToIndex = 0;
        for (int i = 0; i < (m_meshQuadPerCharMultipler -1); i++)
        {
            System.Array.Copy(m_vertices, copyFromIndex, m_vertices, copyToIndex, vertexPerCharCount);
            System.Array.Copy(m_uv, copyFromIndex, m_uv, copyToIndex, vertexPerCharCount);
            copyToIndex += vertexPerCharCount;
        }

        //
        // модифицируем позиции вершин 
        //

        // стандартные размеры и координаты в 3d вершин для smashTextMesh идеально подходят под обеспечение хорошего внешнего вида ЭТО exception
        // 0.01 * pixelSize = 1 пиксел 80x * для хуавея
        Vector3 offsetVert;
        float offsetSize;

        // Offsets come from the text field, already scaled by pixel unit size and
        // fontSizeScaleFactor.
        in_text.GetScaledFontShadowOffsetSize(out offsetVert, out offsetSize);


        int argbBUffCounter = 0;
        int meshPieceCounter = 0;

        // When present, the shadow always takes the first layer.
        if (isItShadow)
        {
            meshPieceCounter += vertexPerCharCount;
            for (int j = argbBUffCounter; j < meshPieceCounter; j++)
            {
                m_colors[j] = in_text.ShadowColor;
                // смещаем тень
                m_vertices[j] += offsetVert;
            }
        }

        if (isItOutline)
        {
            // Four outline layers follow, shifted up, right, down and left by the outline width.
            for (int j = 0; j < 4; j++)
            {
                // Each outline layer starts where the previous one ended: at 0 without a shadow,
                // at vertexPerCharCount with one.
                argbBUffCounter = meshPieceCounter;
                meshPieceCounter += vertexPerCharCount;

                Vector3 outlineOffset;
                switch (j)
                {
                    case 0:
                        outlineOffset = offsetSize * Vector3.up;
                        break;
                    case 1:
                        outlineOffset = offsetSize * Vector3.right;
                        break;
                    case 2:
                        outlineOffset = offsetSize * Vector3.down;
                        break;
                    default:
                        outlineOffset = offsetSize * Vector3.left;
                        break;
                }

                for (int i = argbBUffCounter; i < meshPieceCounter; i++)
                {
                    m_colors[i] = in_text.OutlineColor;
                    m_vertices[i] += outlineOffset;
                }
            }
        }

        // main textSyml
        argbBUffCounter = meshPieceCounter;
        meshPieceCounter += vertexPerCharCount;

        // если в сообщении нет тегов рисуем градиентом
        // иначе вершины меша получат свои цвета

        if (in_text.ColorRangeIsEmpty())
        {
            for (int i = argbBUffCounter; i < meshPieceCounter; i += 4)
            {
                m_colors[i] = in_text.FontColorBottom;
                m_colors[i + 1] = in_text.FontColorBottom;
                m_colors[i + 2] = in_text.FontColorTop;
                m_colors[i + 3] = in_text.FontColorTop;
            }
        }
        else
        {
            for (int i = 0; i < renderReadyCharCount; i++)
            {
                lorlebex_CharSetupType sym = list[i];

                m_colors[argbBUffCounter] = sym.selfColorButton;
                m_colors[argbBUffCounter + 1] = sym.selfColorButton;
                m_colors[argbBUffCounter + 2] = sym.selfColorTop;
                m_colors[argbBUffCounter + 3] = sym.selfColorTop;
                argbBUffCounter += 4;
            }
        }

        int index = 0;
        int startIndex = 0;

        // fontCount covers the quads of every layer, so quad k uses vertices 4k to 4k+3 as
        // triangles (0,1,2) and (0,2,3), whether it is shadow, outline or main text.
        for (int i = 0; i < fontCount; i++)
        {
            // one character consists of a minimum of two triangles
            m_triangles[index] = startIndex;    // 0
            m_triangles[index + 1] = startIndex + 1;    // 1
            m_triangles[index + 2] = startIndex + 2;    // 2

            m_triangles[index + 3] = startIndex;        // 0
            m_triangles[index + 4] = startIndex + 2;    // 2
            m_triangles[index + 5] = startIndex + 3;    // 3

            index += 6;
            startIndex += 4;
        }


        // Cleared before assignment so the new vertex array never conflicts with the old triangle
        // indices.
        m_mesh.Clear(true);
        // установка данных
        m_mesh.vertices = m_vertices;
        m_mesh.uv = m_uv;
        m_mesh.colors = m_colors;
        m_mesh.triangles = m_triangles;


        // Arrays are dropped after the upload; each fill allocates new ones.
        m_vertices = null;
        m_uv = null;
        m_colors = null;
        m_triangles = null;
    }


    // функция вызывается когда текстура шрифта подменилась при использовании GPU смены текстуры
    // меняет мешу данные коорд в uv       
    public void UpdateUVMeshOnly(LORLEBEX_Text in_text)
    {
        bool isItShadow = in_text.EnableShadow;
        bool isItOutline = in_text.EnableOutline;

        m_meshQuadPerCharMultipler = 1;

        if (isItShadow)
        {
            m_meshQuadPerCharMultipler += 1;
        }
        if (isItOutline)
        {
            m_meshQuadPerCharMultipler += 4;
        }

        List<lorlebex_CharSetupType> list = in_text.GetCharSetupForRenderList();
        int renderReadyCharCount = list.Count;
        
        int vertexPerCharCount = renderReadyCharCount * 4;
        int vertexCount = vertexPerCharCount * m_meshQuadPerCharMultipler;
        m_vertexCount = vertexCount;
        int meshOffsetIndex = vertexPerCharCount * (m_meshQuadPerCharMultipler - 1); 
        m_uv = new Vector2[vertexCount];
        int vertexIndex = meshOffsetIndex;


        for (int i = 0; i < renderReadyCharCount; i++)
        {
            lorlebex_CharSetupType sym = list[i];
            LORLEBEX_Glyph glyph = sym.glyphPtr;
            CharacterInfo charInfo = glyph.info;

			if( glyph.info.flipped )
			{
        		// Добавляем вершину текстуры 
        		m_uv[vertexIndex] = new Vector2(charInfo.uv.x, charInfo.uv.y + charInfo.uv.height);
        		m_uv[vertexIndex+1] = new Vector2(charInfo.uv.x, charInfo.uv.y);
        		m_uv[vertexIndex+2] = new Vector2(charInfo.uv.x + charInfo.uv.width, charInfo.uv.y);
        		m_uv[vertexIndex+3] = new Vector2(charInfo.uv.x + charInfo.uv.width, charInfo.uv.y + charInfo.uv.height);
			}
			else
			{
        		// Добавляем вершину текстуры 
        		m_uv[vertexIndex] = new Vector2(charInfo.uv.x + charInfo.uv.width, charInfo.uv.y);
        		m_uv[vertexIndex+1] = new Vector2(charInfo.uv.x, charInfo.uv.y);
        		m_uv[vertexIndex+2] = new Vector2(charInfo.uv.x, charInfo.uv.y + charInfo.uv.height);
        		m_uv[vertexIndex+3] = new Vector2(charInfo.uv.x + charInfo.uv.width, charInfo.uv.y + charInfo.uv.height);
			}

            vertexIndex += 4;
        }

        // выполняем копирование текста чтобы сначала нарисовать тень потом обводку и потом весь остальной текст
        int copyFromIndex = vertexIndex - vertexPerCharCount;
        int copyToIndex = 0;
        // Same layer copying as in FillMesh, for UVs only; colours and positions keep their
        // earlier values.
        for (int i = 0; i < (m_meshQuadPerCharMultipler - 1); i++)
        {
            System.Array.Copy(m_uv, copyFromIndex, m_uv, copyToIndex, vertexPerCharCount);
            copyToIndex += vertexPerCharCount;
        }

        // Присваивание данных
        m_mesh.uv = m_uv;
        m_uv = null;
    }
}
