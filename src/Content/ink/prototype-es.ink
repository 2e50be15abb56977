VAR location = 1
VAR rencontre_yara_1 = 0

-> alep_depart

=== alep_depart ===
[tc 0305 07:45]
[music 1]
Majd, ¿estás despierto?
[wait 2s]
El autobús sale en una hora. Hoy me voy de Alepo.
[picture alep]
Mi última foto de la ciudad.
* [¿Tienes miedo?]
    ¿Tienes miedo?
    Un poco. Pero ya no tengo elección.
* [Cuídate.]
    Cuídate, Nour.
    Te lo prometo. Te escribo en cuanto pueda.
- Casi no me queda batería.
[status busy]
[wait 1.5s]
-> izmir

=== izmir ===
[tc 0305 14:20]
~ location = 2
[status online]
¡Ya estoy en Esmirna!
Majd = ¡Por fin! ¿Qué tal el viaje?
[fake 2000]
Largo. Dormí contra la ventanilla :3:
[wait 3s]
Esta noche un traficante nos llevará a Lesbos.
* [:1:]
    :1:
* [:5:]
    :5:
- Te escribo desde el otro lado.
[music evolve]
-> lesbos

=== lesbos ===
[tc 0306 06:10]
~ location = 3
Majd, lo conseguimos. Estamos en Lesbos.
Al barco le entró agua, pero todos estamos bien.
[wait 2s]
Mándame una foto tuya. Necesito ver una cara amiga.
* [Enviar un selfie]
    [picture majd - mer]
    Gracias. Me da valor.
* [Aquí no hay foto, lo siento.]
    Aquí no hay foto, lo siento.
    No pasa nada. Otra vez será.
- Esta noche tomamos el ferry a Atenas.
[music stop]
-> athenes_201

=== athenes_201 ===
[tc 0307 09:30]
~ location = 4
¡Atenas! El puerto está lleno de familias como nosotros.
Conocí a una chica de Alepo, se llama Yara.
~ rencontre_yara_1 = 1
Quiere ir a Alemania, como yo.
Voy a dormir un poco.
[status away]
[wait 2s]
-> serbie_087

=== serbie_087 ===
[tc 0309 18:00]
~ location = 5
[status online]
[music 2]
Majd = ¿Nour? ¿Dónde estás? Hace dos días.
Perdona, no había cobertura en el camino.
Cruzamos Macedonia a pie. Estoy en Belgrado.
Escucha, te he grabado un mensaje.
[VOCAL fin]
-> END
